/*
 * Each frame, turns mouse movement, the two mouse buttons and sixteen keys into an
 * Input_Device_Status_RC and posts it to the serial port loop. The mouse delta is measured against
 * the previous frame's position. That position is updated even when sending is off, so the first
 * frame after sending resumes does not carry a jump.
 */
using UnityEngine;

/// <summary>
/// 游戏自己读取操作手输入时 (GameManager.bReadUserInput), 把键盘鼠标转成遥控器输入状态 (0x0304),
/// 遥控器串口连接期间每帧发给遥控器串口线程. 挂在场景的 GameManager 物体上.
/// </summary>
public class RobotInput : MonoSingleton<RobotInput>
{
    //keyboard_value 的第 i 位对应 Keys[i]
    public static readonly KeyCode[] Keys = { KeyCode.W, KeyCode.S, KeyCode.A, KeyCode.D, KeyCode.LeftShift, KeyCode.LeftControl,
        KeyCode.Q, KeyCode.E, KeyCode.R, KeyCode.F, KeyCode.G, KeyCode.Z, KeyCode.X, KeyCode.C, KeyCode.V, KeyCode.B };
    Vector3 m_lastMouse;

    void Update()
    {
        //鼠标发送每帧的移动量, 乘以灵敏度 (滑条初值 5 时原样发送)
        Vector3 mouse = Input.mousePosition;
        // Example: a 10-pixel move at sensitivity 10 sends 20, and at 5 it sends 10.
        Vector3 move = (mouse - m_lastMouse) * (DataManager.Instance.MouseSensitive / 5f);
        m_lastMouse = mouse;
        if (!GameManager.Instance.bReadUserInput || !SerialPortManager.Instance.IsConnected)
        {
            return;
        }
        Input_Device_Status_RC input = new Input_Device_Status_RC();
        // The cast to short drops the fractional part, so a scaled move under one unit sends 0.
        input.mouse_x = (short)move.x;
        input.mouse_y = (short)move.y;
        input.left_button_down = (byte)(Input.GetMouseButton(0) ? 1 : 0);
        input.right_button_down = (byte)(Input.GetMouseButton(1) ? 1 : 0);
        for (int i = 0; i < Keys.Length; i++)
        {
            if (Input.GetKey(Keys[i]))
            {
                // Example: holding W and LeftShift sets bits 0 and 4, giving 0x11.
                input.keyboard_value |= (ushort)(1 << i);
            }
        }
        // A new event is posted every frame while connected, even when nothing is pressed.
        ThreadPool.PortLoop.PostEvent(new SendRCInputStatusEvent(input));
    }
}
