/// <summary>
/// Kind of deadite (survival enemy); BossAsh is the boss.
/// </summary>
public enum DeaditeType
{
    None = 0,
    Common = 1,
    Female = 2,
    Kopral = 3,
    Monster1 = 4,
    BossAsh = 5
}
