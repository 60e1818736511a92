// Stand-in for the host's API (Soneta.Delegacje): the countries of business trips, by code, in memory.
using Soneta.Business;

namespace Soneta.Delegacje
{
    public class KrajDelegacji : Row
    {
        public string Kod { get; set; }
        public string Nazwa { get; set; }
        public override string ToString() => Kod;
    }

    public class DelegacjeModule
    {
        private DelegacjeModule(Session session) { KrajeDelegacji = new KrajeTable(session); }

        public static DelegacjeModule GetInstance(Session session) => session.GetModule(s => new DelegacjeModule(s));

        public KrajeTable KrajeDelegacji { get; }

        public class KrajeTable : Table<KrajDelegacji>
        {
            public KrajeTable(Session session) : base(session) { WgKodu = new Key<KrajDelegacji>(this, k => new object[] { k.Kod }); }
            public Key<KrajDelegacji> WgKodu { get; }
        }
    }
}
