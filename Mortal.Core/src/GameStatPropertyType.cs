namespace Mortal.Core
{
    /// <summary>
    /// The gaps before 9 and 99 are intentional numbering, so existing values stay fixed when new
    /// entries are added.
    /// </summary>
    public enum GameStatPropertyType
    {
        一般 = 0,
        陰陽 = 1,   //內功
        善惡 = 2,   //道德
        武功 = 3,   //各式武功
        隱藏 = 9, //隱藏屬性
        無 = 99,    //看不懂的屬性值
    }
}
