/*
 * Provides a fixed catalogue of day types. Each entry has a short Symbol, a Polish display name
 * and one of seven TypDniaST categories. GetListTypDniaSuperTacho builds a new list on every call,
 * so a caller can change its copy without affecting later calls.
 */
using System.Collections.Generic;
using System.Runtime.Serialization.Json;

namespace enova365.pridarex.Kierowcy._dodatek._config.model
{
    public class TypDniaSuperTacho
    {
        /// <summary>
        /// Seven categories with the implicit values 0 to 6 in declaration order. The 28 catalogue
        /// entries collapse onto them; each category is used by at least one entry.
        /// </summary>
        public enum TypDniaST
        {
            Pracy,
            Wolne,
            WolneP,
            Urlop,
            Nieobecnośc,
            Chorobowe,
            Opiekuncze
        }

        /// <summary>
        /// Symbol is not unique in the catalogue, so it cannot serve as a key without choosing
        /// between duplicates.
        /// </summary>
        public string Symbol { get; set; }
        public string Nazwa { get; set; }

        public TypDniaST Typ { get; set; }

        /// <summary>
        /// Entries come back in the order added. P* and W* share the Pracy and Wolne categories
        /// with P and W and differ from them only in Nazwa.
        /// </summary>
        public static List<TypDniaSuperTacho> GetListTypDniaSuperTacho()
        {
            List<TypDniaSuperTacho> lista = new List<TypDniaSuperTacho>();
            lista.Add(new TypDniaSuperTacho() { Symbol = "P", Nazwa = "Praca", Typ = TypDniaSuperTacho.TypDniaST.Pracy });
            lista.Add(new TypDniaSuperTacho() { Symbol = "W", Nazwa = "Wolne", Typ = TypDniaSuperTacho.TypDniaST.Wolne });
            lista.Add(new TypDniaSuperTacho() { Symbol = "P*", Nazwa = "Praca - wybór użytkownika", Typ = TypDniaSuperTacho.TypDniaST.Pracy });
            lista.Add(new TypDniaSuperTacho() { Symbol = "W*", Nazwa = "Wolne - wybór użytkownika", Typ = TypDniaSuperTacho.TypDniaST.Wolne });
            // Wolne is the largest plain group: W, W*, Wx, Wn, Wo and Ws, six entries in all.
            lista.Add(new TypDniaSuperTacho() { Symbol = "Wx", Nazwa = "Wolne za święto", Typ = TypDniaSuperTacho.TypDniaST.Wolne });
            lista.Add(new TypDniaSuperTacho() { Symbol = "Wn", Nazwa = "Wolne za niedzielę", Typ = TypDniaSuperTacho.TypDniaST.Wolne });
            lista.Add(new TypDniaSuperTacho() { Symbol = "Wo", Nazwa = "Wolne obniżające wymiar", Typ = TypDniaSuperTacho.TypDniaST.Wolne });
            lista.Add(new TypDniaSuperTacho() { Symbol = "Ws", Nazwa = "Wolne za dodatkowy dzień wolny", Typ = TypDniaSuperTacho.TypDniaST.Wolne });
            // The three X symbols fall under WolneP, a category separate from the plain Wolne
            // entries above.
            lista.Add(new TypDniaSuperTacho() { Symbol = "Xb", Nazwa = "Wolne za nadgdz bez wniosku pracownika", Typ = TypDniaSuperTacho.TypDniaST.WolneP });
            lista.Add(new TypDniaSuperTacho() { Symbol = "Xw", Nazwa = "Wolne za nadgdz wniosek pracownika", Typ = TypDniaSuperTacho.TypDniaST.WolneP });
            lista.Add(new TypDniaSuperTacho() { Symbol = "Xd", Nazwa = "Wolne oddanie dyżuru", Typ = TypDniaSuperTacho.TypDniaST.WolneP });
            lista.Add(new TypDniaSuperTacho() { Symbol = "U", Nazwa = "Urlop wypoczynkowy", Typ = TypDniaSuperTacho.TypDniaST.Urlop });
            lista.Add(new TypDniaSuperTacho() { Symbol = "Un", Nazwa = "Urlop dodatkowy (osoba niepełnosprawna)", Typ = TypDniaSuperTacho.TypDniaST.Urlop });
            lista.Add(new TypDniaSuperTacho() { Symbol = "Uz", Nazwa = "Urlop na żądanie", Typ = TypDniaSuperTacho.TypDniaST.Urlop });
            lista.Add(new TypDniaSuperTacho() { Symbol = "Uo", Nazwa = "Urlop okolicznosciowy", Typ = TypDniaSuperTacho.TypDniaST.Urlop });
            lista.Add(new TypDniaSuperTacho() { Symbol = "Uoj", Nazwa = "Urlop ojcowski", Typ = TypDniaSuperTacho.TypDniaST.Urlop });
            // Bw occurs twice, here and again below with a longer name, and both entries are
            // Urlop. A search by Symbol that stops at the first match finds this entry.
            lista.Add(new TypDniaSuperTacho() { Symbol = "Bw", Nazwa = "Urlop bezpłatny", Typ = TypDniaSuperTacho.TypDniaST.Urlop });
            lista.Add(new TypDniaSuperTacho() { Symbol = "Nn", Nazwa = "Nieobecność nieusprawiedliwiona", Typ = TypDniaSuperTacho.TypDniaST.Nieobecnośc });
            lista.Add(new TypDniaSuperTacho() { Symbol = "Np", Nazwa = "Nieobecności usprawiedliwiona płatna", Typ = TypDniaSuperTacho.TypDniaST.Nieobecnośc });
            lista.Add(new TypDniaSuperTacho() { Symbol = "Nu", Nazwa = "Nieobecności usprawiedliwiona niepłatna", Typ = TypDniaSuperTacho.TypDniaST.Nieobecnośc });
            // C, Z, Zb, Zs and Zw share Chorobowe. Their percentages exist only in the Nazwa text,
            // not in any numeric field.
            lista.Add(new TypDniaSuperTacho() { Symbol = "C", Nazwa = "Chorobowe", Typ = TypDniaSuperTacho.TypDniaST.Chorobowe });
            lista.Add(new TypDniaSuperTacho() { Symbol = "Bw", Nazwa = "Urlop bezpłatny (na pisemny wniosek)", Typ = TypDniaSuperTacho.TypDniaST.Urlop });
            lista.Add(new TypDniaSuperTacho() { Symbol = "Z", Nazwa = "Zasiłek chorobowy 80% (po 33 dniach )", Typ = TypDniaSuperTacho.TypDniaST.Chorobowe });
            lista.Add(new TypDniaSuperTacho() { Symbol = "Zb", Nazwa = "Zasiłek chorobowy 100 % (po 33 dniach )", Typ = TypDniaSuperTacho.TypDniaST.Chorobowe });
            lista.Add(new TypDniaSuperTacho() { Symbol = "Zs", Nazwa = "Zasiłek chorobowy 70 % (po 33 dniach )", Typ = TypDniaSuperTacho.TypDniaST.Chorobowe });
            lista.Add(new TypDniaSuperTacho() { Symbol = "Zw", Nazwa = "Zasiłek chorobowy 10 % (ubezpieczenie wypadkowe)", Typ = TypDniaSuperTacho.TypDniaST.Chorobowe });
            // Od and Or are the only two Opiekuncze entries; they differ only in Nazwa.
            lista.Add(new TypDniaSuperTacho() { Symbol = "Od", Nazwa = "Zasiłek opiekuńczy", Typ = TypDniaSuperTacho.TypDniaST.Opiekuncze });
            lista.Add(new TypDniaSuperTacho() { Symbol = "Or", Nazwa = "Zasiłek opiekuńczy na członka rodziny", Typ = TypDniaSuperTacho.TypDniaST.Opiekuncze });
            

            return lista;
        }

    }
}
