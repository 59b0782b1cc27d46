namespace Ralronix.CLR.Core
{
    /// <summary>
    /// Levels in rising order of rights; Basic needs no password (see ChangeUserLevel).
    /// </summary>
    public enum UserLevel
    {
        Basic = 0,
        Advanced = 1,
        Service = 2,
    }
}
