// Stand-in for the host's API (Soneta.Place): element definitions, payroll lists, pay slips and their
// elements, and the workers that read a slip's figures. Every figure is plain arithmetic on the current rows:
//   WypElement.Netto: 76% of a positive value (a flat 24% for contributions and tax); a deduction (negative) counts whole.
//   Wyplata.Wartosc and DoWypłaty: the sum of the slip's element Netto, in PLN.
//   InfoWorker.Brutto: the sum of the slip's positive element values.
//   PITInfoWorker.PomniejszenieDiety: the sum of the employee's per-diem summaries (ZestDietPakietMobil.Diety)
//     for the month of the payroll list; PomniejszenieZUS: the part of it that lowers the contribution base,
//     min(PomniejszenieDiety, max(0, Brutto - PrzeciętneWynagrodzenie)).
//   WyplataSkładkiWorker.Razem.Chorobowa.Podstawa: Brutto - PomniejszenieZUS.
using System;
using System.Collections.Generic;
using System.Linq;
using Soneta.Business;
using Soneta.Kadry;
using Soneta.Kalend;
using Soneta.Types;

namespace Soneta.Place
{
    public class DefinicjaElementu : Row
    {
        public string Nazwa { get; set; }
        public override string ToString() => Nazwa;
    }

    public class ListaPlac : Row
    {
        public FromTo Okres { get; set; }
        public bool Zatwierdzona { get; set; }
        public List<Wyplata> Wyplaty => Rows<Wyplata>(w => w.ListaPlac == this);
    }

    public enum TypWyplaty { Etat, Umowa, Inne }

    public abstract class Wyplata : Row
    {
        /// <summary>The base above which per diems lower the contribution base.</summary>
        public const decimal PrzeciętneWynagrodzenie = 7000m;

        protected Wyplata(ListaPlac listaPlac, Pracownik pracownik) { ListaPlac = listaPlac; Pracownik = pracownik; Session = pracownik.Session; }

        public ListaPlac ListaPlac { get; }
        public Pracownik Pracownik { get; }
        public PracHistoria PracHistoria => Pracownik.Last;
        public abstract TypWyplaty Typ { get; }
        public List<WypElement> Elementy => Rows<WypElement>(e => e.Wyplata == this);
        public PlaceModule Module => PlaceModule.GetInstance(Session);
        public Currency Wartosc => new Currency(Elementy.Sum(e => e.Netto), "PLN");
        public Currency DoWypłaty => Wartosc;

        private decimal Brutto => Elementy.Where(e => e.Wartosc > 0).Sum(e => e.Wartosc);

        private decimal Diety
        {
            get
            {
                var miesiac = new YearMonth(ListaPlac.Okres.From);
                return (decimal)Rows<ZestDietPakietMobil>(z => z.Pracownik == Pracownik && z.Miesiac == miesiac).Sum(z => z.Diety);
            }
        }

        private decimal PomniejszenieZUS => Math.Min(Diety, Math.Max(0m, Brutto - PrzeciętneWynagrodzenie));

        public class InfoWorker
        {
            protected Wyplata wyplata;
            public decimal Brutto => wyplata.Brutto;
        }

        public class PITInfoWorker
        {
            public Wyplata Wypłata { get; set; }
            public decimal PomniejszenieDiety => Wypłata.Diety;
            public decimal PomniejszenieZUS => Wypłata.PomniejszenieZUS;
        }

        internal decimal PodstawaChorobowa => Brutto - PomniejszenieZUS;
    }

    public class WyplataEtat : Wyplata
    {
        public WyplataEtat(ListaPlac listaPlac, Pracownik pracownik) : base(listaPlac, pracownik) { }
        public override TypWyplaty Typ => TypWyplaty.Etat;
    }

    public class WyplataUmowa : Wyplata
    {
        public WyplataUmowa(ListaPlac listaPlac, Pracownik pracownik) : base(listaPlac, pracownik) { }
        public override TypWyplaty Typ => TypWyplaty.Umowa;
    }

    public class WyplataInne : Wyplata
    {
        public WyplataInne(ListaPlac listaPlac, Pracownik pracownik) : base(listaPlac, pracownik) { }
        public override TypWyplaty Typ => TypWyplaty.Inne;
    }

    public class WyplataEtatWorker : Wyplata.InfoWorker
    {
        public WyplataEtat Wypłata { get => (WyplataEtat)wyplata; set => wyplata = value; }
    }

    public class WyplataUmowaWorker : Wyplata.InfoWorker
    {
        public WyplataUmowa Wypłata { get => (WyplataUmowa)wyplata; set => wyplata = value; }
    }

    public class WyplataInneWorker : Wyplata.InfoWorker
    {
        public WyplataInne Wypłata { get => (WyplataInne)wyplata; set => wyplata = value; }
    }

    public class WyplataSkładkiWorker
    {
        public Wyplata Wypłata { get; set; }
        public SkładkiRazem Razem => new SkładkiRazem(Wypłata.PodstawaChorobowa);

        public class SkładkiRazem
        {
            internal SkładkiRazem(decimal podstawaChorobowa) { Chorobowa = new Składka(podstawaChorobowa); }
            public Składka Chorobowa { get; }
        }

        public class Składka
        {
            internal Składka(decimal podstawa) { Podstawa = podstawa; }
            public decimal Podstawa { get; }
        }
    }

    public class SkładnikElementu
    {
        public Time Czas { get; set; } = Time.Zero;
    }

    public class WypElement : Row
    {
        public WypElement(Wyplata wyplata, DefinicjaElementu definicja) { Wyplata = wyplata; Definicja = definicja; Session = wyplata.Session; }

        public Wyplata Wyplata { get; }
        public DefinicjaElementu Definicja { get; }
        public string Nazwa => Definicja.Nazwa;
        public decimal Wartosc { get; set; }
        public decimal Netto => Wartosc > 0 ? Math.Round(Wartosc * 0.76m, 2) : Wartosc;
        public bool Korekta { get; set; }
        public SkładnikElementu SkładnikGłówny { get; } = new SkładnikElementu();
        public Time Czas => SkładnikGłówny.Czas;
    }

    public class WypElementDodatek : WypElement
    {
        public WypElementDodatek(Wyplata wyplata, DefinicjaElementu definicja) : base(wyplata, definicja) { }
    }

    /// <summary>The pay-slip table, on which add-ons register their workers.</summary>
    public class Wyplaty : Table<Wyplata>
    {
        public Wyplaty(Session session) : base(session) { }
    }

    public class PlaceModule
    {
        private PlaceModule(Session session)
        {
            DefElementow = new DefElementowTable(session);
            WypElementy = new Table<WypElement>(session);
            ListyPlac = new Table<ListaPlac>(session);
            Wyplaty = new Wyplaty(session);
            if (session.Login.Database.Seeded.Add("Place"))
            {
                DefElementow.AddRow(new DefinicjaElementu { Guid = new Guid("00000000-0007-0002-0158-000000000000"), Nazwa = "Alimenty" });
                DefElementow.AddRow(new DefinicjaElementu { Guid = new Guid("00000000-0007-0002-0159-000000000000"), Nazwa = "Zajęcie komornicze" });
            }
        }

        public static PlaceModule GetInstance(Session session) => session.GetModule(s => new PlaceModule(s));

        public DefElementowTable DefElementow { get; }
        public Table<WypElement> WypElementy { get; }
        public Table<ListaPlac> ListyPlac { get; }
        public Wyplaty Wyplaty { get; }

        public class DefElementowTable : Table<DefinicjaElementu>
        {
            public DefElementowTable(Session session) : base(session) { WgNazwy = new Key<DefinicjaElementu>(this, d => new object[] { d.Nazwa }); }
            public Key<DefinicjaElementu> WgNazwy { get; }
        }
    }
}
