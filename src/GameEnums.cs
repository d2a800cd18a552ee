/// <summary>
/// 登录与比赛阶段的各种叫法. 同一个值在各枚举里是同一个数: 已登录 = 1; 比赛阶段 0 未开始, 1 就绪,
/// 2 准备倒计时, 3 裁判系统自检, 4 五秒倒计时, 5 比赛中, 6 结算.
/// </summary>
public enum LoginStatusDef
{
    NotConnected = 0,
    GameServerConnected = 1,
}

public enum ConnectStatus
{
    Unlogined = 0,
    Logined = 1,
}

/// <summary>
/// 登录回包 ClientLoginAck.result.
/// </summary>
public enum enumLoginRep
{
    Failed = 0,
    Succeed = 1,
    Refused = 2,    //服务器拒绝
    RoleExist = 3,  //该座位已有人登录
}

public enum SELECT_SERVER_TYPE
{
    NO = 0,
    YES = 1,
}

public enum GameStatus
{
    NotStarted = 0,
    Prepare = 2,
    RefereeWaiting = 3,
    Playing = 5,
    End = 6,
}

public enum GameStatusCode
{
    Action = 5,
}

public enum GameStatusEnum
{
    GAME = 5,
}

public enum GameProgressDef
{
    NOT_READY = 0,
    INIT = 0,
    PREP_READY = 1,
    PREPARE = 2,
    SELF_CHECK = 3,
    BATTLE = 5,
}

/// <summary>
/// 新一局开始前的阶段.
/// </summary>
public enum GameStage
{
    Init = 0,
    Ready = 1,
    Judge = 2,
}

public static class NetControlCode
{
    /// <summary>
    /// 基地受击提示的冷却, 秒.
    /// </summary>
    public const int MessageCD = 3;
}
