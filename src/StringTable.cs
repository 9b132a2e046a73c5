namespace RoundTableLogic
{
    /// <summary>
    /// Stand-in for the hidden string table, which is not part of this code: it decodes nothing and
    /// holds no text. au returns an opaque key made from the number (the number as text), so one
    /// number gives the same key on every client.
    /// </summary>
    public class StringTable
    {
        public static string au(int a_Number)
        {
            return a_Number.ToString();
        }
    }
}
