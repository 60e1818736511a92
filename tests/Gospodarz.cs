using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using Soneta.Business;
using Soneta.Business.ImpExp;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PriveTecKierowcy.Tests
{
    /// <summary>
    /// What the host does around the add-on: code pages and Polish culture at start, a Login on a new
    /// stand-in database, a context for a worker, and the dialog's OK of a filter's private callback.
    /// </summary>
    public static class Gospodarz
    {
        [ModuleInitializer]
        internal static void Start()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = new CultureInfo("pl-PL");
        }

        public static Session NowaBaza()
        {
            return new Login().CreateSession(false, false, "test");
        }

        public static Context Kontekst(Session session, params object[] obiekty)
        {
            Context cx = Context.Empty.Clone(session);
            foreach (object o in obiekty) cx.Set(o);
            return cx;
        }

        /// <summary>File > Import as the host starts it: CreateReader10 is refused by the licence, after it has set the filter's Context.</summary>
        public static T Filtr<T>(Session session) where T : ImportFilter, new()
        {
            T filtr = new T { Login = session.Login };
            Assert.Contains("licencji", Assert.ThrowsAny<Exception>(() => filtr.CreateReader10()).Message);
            return filtr;
        }

        /// <summary>A private field or method result of the add-on's object, as the tests cannot reach it otherwise.</summary>
        public static T Pole<T>(object obj, string nazwa)
        {
            return (T)obj.GetType().GetField(nazwa, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(obj);
        }

        public static object Wywolaj(object obj, string metoda, params object[] args)
        {
            try
            {
                return obj.GetType().GetMethod(metoda, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(obj, args);
            }
            catch (TargetInvocationException ex)
            {
                throw ex.InnerException;
            }
        }

        public static string Plik(string nazwa, string tresc, Encoding kodowanie = null)
        {
            string sciezka = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), nazwa);
            Directory.CreateDirectory(Path.GetDirectoryName(sciezka));
            File.WriteAllText(sciezka, tresc, kodowanie ?? Encoding.GetEncoding("windows-1250"));
            return sciezka;
        }
    }
}
