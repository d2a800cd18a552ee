/*
 * Counts down through freeze sprites, switching once a second, then destroys its GameObject.
 * Update shows array entries 1 to 4 at seconds one to four; the image keeps its first sprite for
 * the first second. At five seconds the index reaches 5 and nothing changes, and at six seconds
 * the object is destroyed.
 */
using UnityEngine;
using UnityEngine.UI;

public class FreezeItem : MonoBehaviour
{
    public Image img;

    int index;
    float timing;
    Sprite[] spriteArr;

    void Start()
    {
        index = 0;
        timing = 1.0f;

        spriteArr = new Sprite[5];
        spriteArr[0] = SpriteManager.Get("freeze_5");
        spriteArr[1] = SpriteManager.Get("freeze_4");
        spriteArr[2] = SpriteManager.Get("freeze_3");
        spriteArr[3] = SpriteManager.Get("freeze_2");
        spriteArr[4] = SpriteManager.Get("freeze_1");


    }

    void Update()
    {
        timing -= Time.deltaTime;

        // Destruction happens on the timer expiry after the index has already passed the last
        // sprite.
        if (timing <= 0 && index >= spriteArr.Length)
        {
            Destroy(gameObject);
            return;
        }
        else if (timing <= 0)
        {
            timing = 1.0f;
            index += 1;
            if (index >= spriteArr.Length)
            {
                return;
            }
            img.sprite = spriteArr[index];
            img.SetNativeSize();
        }
    }
}
