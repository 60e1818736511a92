using System;
using Soneta.Business;

namespace PriveTec.Kierowcy._dodatek._licence
{
    /// <summary>
    /// Sprawdzenie licencji dodatku w bazie danych.
    /// </summary>
    public class LicenceAddons
    {
        public const string NazwaDodatku = "PRIDAREX Import CP Kierowcy";

        /// <summary>
        /// Gdy licencja bazy nie obejmuje dodatku, rzuca wyjątek z komunikatem dla użytkownika.
        /// </summary>
        public static void CheckLicence(Context cx)
        {
            if (!cx.Session.Login.Licences.IsLicensed(NazwaDodatku))
            {
                throw new Exception("Brak licencji na dodatek " + NazwaDodatku + " w tej bazie danych.");
            }
        }
    }
}
