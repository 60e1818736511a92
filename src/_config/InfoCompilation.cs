namespace enova365.pridarex.Kierowcy._dodatek._config
{
    public class InfoCompilation
    {
        /// <summary>
        /// Recomputed on every read from the file's current last-write time; nothing is cached.
        /// </summary>
        public string Aktualizacja => PobierzDateKompilacji();

        public string Copyright => PobierzCopyright();

        private string PobierzDateKompilacji()
        {
            string filePath = System.Reflection.Assembly.GetExecutingAssembly().Location;
            System.DateTime creationTime = new System.IO.FileInfo(filePath).LastWriteTime;
            // Pads the year to four digits and the month and day to two, so month 3 becomes "03".
            return string.Format("Aktualizacja: " + creationTime.Year.ToString("0000") + "-" + creationTime.Month.ToString("00") + "-" + creationTime.Day.ToString("00"));
        }
        private string PobierzCopyright()
        {
            return string.Format("created by PRIDAREX Copyright Ⓒ 2021");
        }
    }
}
