namespace EvroLor.Utils
{
    /// <summary>
    /// Programmteil, dem ein Protokolleintrag zugeordnet wird
    /// </summary>
    public enum LogAppModul
    {
        General,
        Terminal,
        Client,
        Lauffaehig
    }
}
