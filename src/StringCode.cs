/// <summary>
/// 多语言文本的键: 每个常量的值就是它自己的名字, LanguageManager.GetString 用它查表.
/// </summary>
public static class StringCode
{
    /// <summary>
    /// nameof makes each value equal to its own identifier, so renaming a constant also changes the
    /// key passed to LanguageManager.GetString. The language tables must then change with it.
    /// </summary>
    public const string Message_RedBaseBehit = nameof(Message_RedBaseBehit);
    public const string Message_BlueBaseBehit = nameof(Message_BlueBaseBehit);
    public const string Message_RedBaseRemoveInvincibility = nameof(Message_RedBaseRemoveInvincibility);
    public const string Message_BlueBaseRemoveInvincibility = nameof(Message_BlueBaseRemoveInvincibility);
    /// <summary>
    /// Because the key is the identifier text, these names must be spelled exactly as they are in
    /// the language tables.
    /// </summary>
    public const string Message_RedBaseShiledLose = nameof(Message_RedBaseShiledLose);
    public const string Message_BlueBaseShiledLose = nameof(Message_BlueBaseShiledLose);
    public const string Message_RedBaseRemoveInvincibilityAndShiledLose = nameof(Message_RedBaseRemoveInvincibilityAndShiledLose);
    public const string Message_BlueBaseRemoveInvincibilityAndShiledLose = nameof(Message_BlueBaseRemoveInvincibilityAndShiledLose);
    public const string MessageCenter_BlueMissileHitRedBase = nameof(MessageCenter_BlueMissileHitRedBase);
    public const string MessageCenter_BlueMissileHitRedOutpost = nameof(MessageCenter_BlueMissileHitRedOutpost);
    public const string MessageCenter_RedMissileHitBlueBase = nameof(MessageCenter_RedMissileHitBlueBase);
    public const string MessageCenter_RedMissileHitBlueOutpost = nameof(MessageCenter_RedMissileHitBlueOutpost);
}
