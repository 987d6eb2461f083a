namespace Evrolor.Zeiterfassung.Logic
{
    /// <summary>
    /// Die eine Geschäftslogik der Anwendung, geteilt von Webclient und Terminaldienst
    /// </summary>
    public class SingletonBusinessFacade : AbstractBusinessFacade
    {
        private static readonly SingletonBusinessFacade instance = new SingletonBusinessFacade();

        private SingletonBusinessFacade()
        {
        }

        public static SingletonBusinessFacade Instance
        {
            get { return instance; }
        }
    }
}
