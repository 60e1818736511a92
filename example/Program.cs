// The host's part, and no more: a Login on a new stand-in database, the add-on's registrations read from its
// assembly, each import filter started as File > Import starts it, and each registered worker's actions listed.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using Soneta.Business;
using Soneta.Business.ImpExp;

Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = new CultureInfo("pl-PL");

var login = new Login();
var session = login.CreateSession(false, false, "example");
var dodatek = typeof(enova365.pridarex.Kierowcy._dodatek.Tools).Assembly;

foreach (var filtr in dodatek.GetCustomAttributes<ImportFilterAttribute>())
{
    var importFilter = (ImportFilter)Activator.CreateInstance(filtr.FilterType);
    importFilter.Login = login;
    try
    {
        Console.WriteLine($"{filtr.Name}: {importFilter.CreateReader10()}");
    }
    catch (Exception ex)
    {
        Console.WriteLine($"{filtr.Name}: {ex.Message}");
    }
}

var cx = Context.Empty.Clone(session);
foreach (var worker in dodatek.GetCustomAttributes<WorkerAttribute>())
{
    Console.WriteLine($"{worker.WorkerType.Name} ({worker.DataType.Name}):");
    foreach (var m in worker.WorkerType.GetMethods().Where(m => m.GetCustomAttribute<ActionAttribute>() != null))
    {
        var isVisible = worker.WorkerType.GetMethod("IsVisible" + m.Name, BindingFlags.Public | BindingFlags.Static);
        var widoczna = isVisible == null || (bool)isVisible.Invoke(null, new object[] { cx });
        Console.WriteLine($"  {m.GetCustomAttribute<ActionAttribute>().Name}: {(widoczna ? "widoczna" : "ukryta")}");
    }
}
