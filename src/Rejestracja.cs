using Soneta.Business;
using Soneta.Business.ImpExp;
using Soneta.Business.UI;
using Soneta.Place;
using enova365.pridarex.Kierowcy._dodatek;
using enova365.pridarex.Kierowcy._dodatek._config;
using enova365.pridarex.Kierowcy._dodatek.Workers;

[assembly: ImportFilter(Tools.NazwaImportera, typeof(ImportCzasPracyKierowcy))]
[assembly: ImportFilter(Tools.NazwaImporteraXML, typeof(ImportCzasPracyKierowcyXML))]
[assembly: Worker(typeof(WorkerListaPlac_e), typeof(Wyplaty))]
[assembly: Worker(typeof(WorkerNaliczanieWyplat_e), typeof(Wyplaty))]
[assembly: Worker(typeof(WorkerPremiujPracownika), typeof(Wyplaty))]
[assembly: Worker(typeof(UstawieniaKierowcy), typeof(ConfigSection))]
