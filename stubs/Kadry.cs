// Stand-in for the host's API (Soneta.Kadry): employees with their features, current history record
// (Etat.PakietMobilnosci) and calendar days, and their allowances with allowance history, in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using Soneta.Business;
using Soneta.Kalend;
using Soneta.Place;
using Soneta.Types;

namespace Soneta.Kadry
{
    public class Pracownik : Row
    {
        public Pracownik() { Last = new PracHistoria(this); }

        public string Kod { get; set; }
        public string Nazwisko { get; set; }
        public string Imię { get; set; }
        public string NazwiskoImię => Nazwisko + " " + Imię;
        public string Nazwa => NazwiskoImię;
        public Features Features { get; } = new Features();
        /// <summary>The current history record.</summary>
        public PracHistoria Last { get; }

        public DniPracownika<DzienPracy> DniPracy => new DniPracownika<DzienPracy>(d => Rows<DzienPracy>(x => x.Pracownik == this && x.Data == d).FirstOrDefault());
        public DniPracownika<DzienPlanu> DniPlanu => new DniPracownika<DzienPlanu>(d => Rows<DzienPlanu>(x => x.Pracownik == this && x.Data == d).FirstOrDefault());

        public override string ToString() => NazwiskoImię + " [" + Kod + "]";
    }

    /// <summary>The employee's days of one kind, by date; null where there is none.</summary>
    public class DniPracownika<T>
    {
        private readonly Func<Date, T> get;
        internal DniPracownika(Func<Date, T> get) { this.get = get; }
        public T this[Date date] => get(date);
    }

    public class PracHistoria
    {
        private readonly Pracownik pracownik;
        internal PracHistoria(Pracownik pracownik) { this.pracownik = pracownik; }
        public string Nazwisko => pracownik.Nazwisko;
        public string Imie => pracownik.Imię;
        public Etat Etat { get; } = new Etat();
    }

    public class Etat
    {
        public bool PakietMobilnosci { get; set; }
    }

    /// <summary>An employee's allowance; its name is its latest history record's element. Added, it gets one empty history record.</summary>
    public class Dodatek : Row
    {
        public Dodatek(Pracownik pracownik) { Pracownik = pracownik; Session = pracownik.Session; }

        public Pracownik Pracownik { get; }
        public List<DodHistoria> Historia => Rows<DodHistoria>(h => h.Dodatek == this);
        public string Nazwa => Historia.LastOrDefault()?.Element?.Nazwa;

        protected internal override void OnAdded() => KadryModule.GetInstance(Session).DodHistorie.AddRow(new DodHistoria(this));
    }

    public class DodHistoria : Row
    {
        public DodHistoria(Dodatek dodatek) { Dodatek = dodatek; Session = dodatek.Session; }

        public Dodatek Dodatek { get; }
        public FromTo Okres { get; set; }
        public FromTo Aktualnosc { get; set; }
        public DefinicjaElementu Element { get; set; }
        public Currency Podstawa { get; set; }
    }

    public class KadryModule
    {
        private readonly Session session;

        private KadryModule(Session session)
        {
            this.session = session;
            Pracownicy = new PracownicyTable(session);
            Dodatki = new DodatkiTable(session);
            DodHistorie = new Table<DodHistoria>(session);
        }

        public static KadryModule GetInstance(Session session) => session.GetModule(s => new KadryModule(s));

        public PracownicyTable Pracownicy { get; }
        public DodatkiTable Dodatki { get; }
        public Table<DodHistoria> DodHistorie { get; }
        public PlaceModule Place => PlaceModule.GetInstance(session);

        public class PracownicyTable : Table<Pracownik>
        {
            public PracownicyTable(Session session) : base(session) { WgKodu = new Key<Pracownik>(this, p => new object[] { p.Kod }); }
            public Key<Pracownik> WgKodu { get; }
        }

        public class DodatkiTable : Table<Dodatek>
        {
            public DodatkiTable(Session session) : base(session) { }
            public Dodatek WgNazwy(Pracownik pracownik, string nazwa) => Typed.FirstOrDefault(d => d.Pracownik == pracownik && d.Nazwa == nazwa);
        }
    }
}
