namespace PriveTec.Kierowcy._dodatek.ExtPremiujNetto
{
    /// <summary>
    /// Jeden wiersz arkusza premii: imię i nazwisko, kod pracownika w enova, kwota.
    /// </summary>
    public class PremiujPracData
    {
        public string ImieNazwisko { get; set; }
        public string KodEnova { get; set; }
        public double PrzelewKwota { get; set; }
    }
}
