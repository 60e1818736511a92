// Stand-in for the host's API (Soneta.Kalend): day, zone and absence definitions (the standard ones come
// with every new database, by the host's fixed Guids), plan days and work days with their zones, absences,
// per-diem summaries and the employee's calendar, in memory.
//   KalkulatorPracownika.KalkPlanu[date]: Sunday Niedziela, a date in KalendModule.Swieta Swieto, Saturday Wolny, else Pracy.
//   StrefaPracy.CzasRozliczanyWyliczony: the part of the zone's time that the employee's overtime of that month covers,
//   min(Czas, sum of Czas of his work zones in that month whose definition name starts with "Nadgodziny dobowe").
using System;
using System.Collections.Generic;
using System.Linq;
using Soneta.Business;
using Soneta.Delegacje;
using Soneta.Kadry;
using Soneta.Place;
using Soneta.Types;

namespace Soneta.Kalend
{
    public class DefinicjaDnia : Row
    {
        public static readonly Guid Pracy = new Guid("00000000-0006-0002-0001-000000000000");
        public static readonly Guid Wolny = new Guid("00000000-0006-0002-0002-000000000000");
        public static readonly Guid Niedziela = new Guid("00000000-0006-0002-0003-000000000000");
        public static readonly Guid Swieto = new Guid("00000000-0006-0002-0004-000000000000");

        public string Nazwa { get; set; }
        public override string ToString() => Nazwa;
    }

    public class DefinicjaStrefy : Row
    {
        public static readonly Guid Pracy = new Guid("00000000-0006-0003-0001-000000000000");

        public string Nazwa { get; set; }
        public override string ToString() => Nazwa;
    }

    public class DefinicjaNieobecnosci : Row
    {
        public static readonly Guid UrlopWypoczynkowy = new Guid("00000000-0006-0005-0028-000000000000");

        public string Nazwa { get; set; }
        public override string ToString() => Nazwa;
    }

    /// <summary>Start and length of a zone.</summary>
    public class CzasStrefy
    {
        public Time OdGodziny { get; set; } = Time.Empty;
        public Time Czas { get; set; } = Time.Zero;
    }

    public class DzienPlanu : Row
    {
        public DzienPlanu(Pracownik pracownik, Date data) { Pracownik = pracownik; Data = data; Session = pracownik.Session; }

        public Pracownik Pracownik { get; }
        public Date Data { get; }
        public DefinicjaDnia Definicja { get; set; }
        public List<StrefaKalendarza> Strefy => Rows<StrefaKalendarza>(s => s.Dzien == this);
    }

    public class StrefaKalendarza : Row
    {
        public StrefaKalendarza(DzienPlanu dzien) { Dzien = dzien; Session = dzien.Session; }

        public DzienPlanu Dzien { get; }
        public DefinicjaStrefy Definicja { get; set; }
        public CzasStrefy Praca { get; } = new CzasStrefy();
        public Time Czas => Praca.Czas;
    }

    public class DzienPracy : Row
    {
        public DzienPracy(Pracownik pracownik, Date data) { Pracownik = pracownik; Data = data; Session = pracownik.Session; }

        public Pracownik Pracownik { get; }
        public Date Data { get; }
        public List<StrefaPracy> Strefy => Rows<StrefaPracy>(s => s.Dzien == this);
    }

    public class StrefaPracy : Row
    {
        public StrefaPracy(DzienPracy dzien) { Dzien = dzien; Session = dzien.Session; }

        public DzienPracy Dzien { get; }
        public DefinicjaStrefy Definicja { get; set; }
        public CzasStrefy Praca { get; } = new CzasStrefy();
        public Time Czas => Praca.Czas;

        public Time CzasRozliczanyWyliczony
        {
            get
            {
                var miesiac = new YearMonth(Dzien.Data);
                var nadgodziny = Rows<StrefaPracy>(s => s != this && s.Dzien.Pracownik == Dzien.Pracownik
                        && new YearMonth(s.Dzien.Data) == miesiac && s.Definicja?.Nazwa?.StartsWith("Nadgodziny dobowe") == true)
                    .Aggregate(Time.Zero, (suma, s) => suma + s.Czas);
                return nadgodziny < Czas ? nadgodziny : Czas;
            }
        }
    }

    public enum PrzyczynaUrlopu { Planowy, NaŻądanie }

    public class UrlopNieobecnosci
    {
        public PrzyczynaUrlopu Przyczyna { get; set; }
    }

    public class NieobecnośćPracownika : Row
    {
        public NieobecnośćPracownika(Pracownik pracownik) { Pracownik = pracownik; Session = pracownik.Session; }

        public Pracownik Pracownik { get; }
        public DefinicjaNieobecnosci Definicja { get; set; }
        public FromTo Okres { get; set; }
        public UrlopNieobecnosci Urlop { get; } = new UrlopNieobecnosci();
    }

    public class ZestDietPakietMobil : Row
    {
        public ZestDietPakietMobil(Pracownik pracownik) { Pracownik = pracownik; Session = pracownik.Session; }

        public Pracownik Pracownik { get; }
        public YearMonth Miesiac { get; set; }
        public KrajDelegacji KrajOddelegowania { get; set; }
        public double Diety { get; set; }
    }

    /// <summary>The employee's calendar, computed day by day.</summary>
    public class KalkulatorPracownika
    {
        public KalkulatorPracownika(Pracownik pracownik, object okres = null)
        {
            var kalend = KalendModule.GetInstance(pracownik.Session);
            KalkPlanu = new DniPracownika<DzienKalkulatora>(d => new DzienKalkulatora(d, kalend.DefinicjeDni[
                d.DayOfWeek == DayOfWeek.Sunday ? DefinicjaDnia.Niedziela
                : kalend.Swieta.Contains(d) ? DefinicjaDnia.Swieto
                : d.DayOfWeek == DayOfWeek.Saturday ? DefinicjaDnia.Wolny
                : DefinicjaDnia.Pracy]));
        }

        public DniPracownika<DzienKalkulatora> KalkPlanu { get; }

        public class DzienKalkulatora
        {
            internal DzienKalkulatora(Date data, DefinicjaDnia definicja) { Data = data; Definicja = definicja; }
            public Date Data { get; }
            public DefinicjaDnia Definicja { get; }
        }
    }

    public class KalendModule
    {
        private readonly Session session;

        private KalendModule(Session session)
        {
            this.session = session;
            DniKalendarza = new Table<DzienPlanu>(session);
            DefinicjeDni = new Table<DefinicjaDnia>(session);
            StrefyKalandarza = new Table<StrefaKalendarza>(session);
            DefinicjeStref = new DefinicjeStrefTable(session);
            DniPracy = new Table<DzienPracy>(session);
            StrefyPracy = new Table<StrefaPracy>(session);
            Nieobecnosci = new NieobecnosciTable(session);
            DefNieobecnosci = new Table<DefinicjaNieobecnosci>(session);
            ZestDietPaMob = new ZestDietTable(session);
            if (session.Login.Database.Seeded.Add("Kalend")) DodajStandardowe();
        }

        public static KalendModule GetInstance(Session session) => session.GetModule(s => new KalendModule(s));

        public Table<DzienPlanu> DniKalendarza { get; }
        public Table<DefinicjaDnia> DefinicjeDni { get; }
        public Table<StrefaKalendarza> StrefyKalandarza { get; }
        public DefinicjeStrefTable DefinicjeStref { get; }
        public Table<DzienPracy> DniPracy { get; }
        public Table<StrefaPracy> StrefyPracy { get; }
        public NieobecnosciTable Nieobecnosci { get; }
        public NieobecnosciTable NieobecnosciIdx => Nieobecnosci;
        public Table<DefinicjaNieobecnosci> DefNieobecnosci { get; }
        public ZestDietTable ZestDietPaMob { get; }
        /// <summary>The holidays of this database's calendar.</summary>
        public List<Date> Swieta => session.Login.Database.Swieta;
        public PlaceModule Place => PlaceModule.GetInstance(session);

        public class DefinicjeStrefTable : Table<DefinicjaStrefy>
        {
            public DefinicjeStrefTable(Session session) : base(session) { WgNazwy = new Key<DefinicjaStrefy>(this, d => new object[] { d.Nazwa }); }
            public Key<DefinicjaStrefy> WgNazwy { get; }
        }

        public class NieobecnosciTable : Table<NieobecnośćPracownika>
        {
            public NieobecnosciTable(Session session) : base(session) { WgPracownik = new SubKey<NieobecnośćPracownika>(this, n => n.Pracownik); }
            public SubKey<NieobecnośćPracownika> WgPracownik { get; }
        }

        public class ZestDietTable : Table<ZestDietPakietMobil>
        {
            public ZestDietTable(Session session) : base(session) { WgHost = new SubKey<ZestDietPakietMobil>(this, z => z.Pracownik); }
            public SubKey<ZestDietPakietMobil> WgHost { get; }
        }

        private void DodajStandardowe()
        {
            void Dzien(Guid g, string n) => DefinicjeDni.AddRow(new DefinicjaDnia { Guid = g, Nazwa = n });
            Dzien(DefinicjaDnia.Pracy, "Pracy");
            Dzien(DefinicjaDnia.Wolny, "Wolny");
            Dzien(DefinicjaDnia.Niedziela, "Niedziela");
            Dzien(DefinicjaDnia.Swieto, "Święto");
            Dzien(new Guid("00000000-0006-0002-0007-000000000000"), "Wolny za święto");
            DefinicjeStref.AddRow(new DefinicjaStrefy { Guid = DefinicjaStrefy.Pracy, Nazwa = "Praca" });
            foreach (var (numer, nazwa) in new[] {
                ("0028", "Urlop wypoczynkowy"), ("0003", "Zwolnienie chorobowe"), ("0038", "Urlop ojcowski (art 182.3 kp)"),
                ("0011", "Urlop okolicznościowy"), ("0002", "Nieobec.nieusprawiedliwiona"), ("0018", "Urlop bezpłatny (art 174 kp)"),
                ("0017", "Nieobec.usprawiedliwiona płatn"), ("0008", "Nieobec.usprawiedliwiona niepł") })
                DefNieobecnosci.AddRow(new DefinicjaNieobecnosci { Guid = new Guid("00000000-0006-0005-" + numer + "-000000000000"), Nazwa = nazwa });
        }
    }
}
