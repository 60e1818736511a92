/*
 * Checks that every import filter registered on the assembly containing Tools through
 * ImportFilterAttribute refuses to create a reader when there is no licence.
 */
using System.Linq;
using System.Reflection;
using Soneta.Business;
using Soneta.Business.ImpExp;
using enova365.pridarex.Kierowcy._dodatek;
using Xunit;

namespace PriveTecKierowcy.Tests
{
    public class RejestracjaTests
    {
        [Fact]
        public void ObaFiltryImportuOdmawiajaBezLicencji()
        {
            Session session = Gospodarz.NowaBaza();
            var filtry = typeof(Tools).Assembly.GetCustomAttributes<ImportFilterAttribute>().ToList();
            // Exactly the two importer names must be registered, and the actual names are sorted
            // before the comparison.
            Assert.Equal(new[] { Tools.NazwaImportera, Tools.NazwaImporteraXML }, filtry.Select(f => f.Name).OrderBy(n => n));
            foreach (ImportFilterAttribute f in filtry)
            {
                var filtr = (ImportFilter)System.Activator.CreateInstance(f.FilterType);
                // Each filter gets the login of a fresh database, and CreateReader10 must throw
                // with a message containing licencji.
                filtr.Login = session.Login;
                var ex = Assert.ThrowsAny<System.Exception>(() => filtr.CreateReader10());
                Assert.Contains("licencji", ex.Message);
            }
        }
    }
}
