/*
 * Holds one employee's allowance row for a country and month, filled either through the
 * constructor or from XML. The node-list overload walks the children of a "Pola" element and hands
 * each one, with its inner text, to the node overload, which assigns values by element name and by
 * the Name attribute of "Pole" elements.
 */
using System;
using System.Xml;

namespace enova365.pridarex.Kierowcy._dodatek.model
{
    public class ZestDietPakietMobilModel
    {
        public ZestDietPakietMobilModel()
        { }
        public ZestDietPakietMobilModel(string kodPrac, string kodKraj, string miesiac, double diety, Soneta.Types.Time czas)
        {
            KodPracownika = kodPrac;
            KodKraju = kodKraj;
            Miesiac = miesiac;
            Diety = diety;
            Czas = czas;
        }
        public string KodPracownika { get; set; }
        public string KodKraju { get; set; }
        public string Miesiac { get; set; }

        public double Diety { get; set; }

        public Soneta.Types.Time Czas { get; set; }
        internal void GetTagNameValue(XmlNode child, string value)
        {
            if (child.Name == "Pracownik")
            {
                // The code comes from the text passed in, which is the node's InnerText when
                // called from the list overload.
                KodPracownika = value;
            }

            if (child.Name == "Pole")
            {
                // Every Pole must carry Name and Value attributes; Pole elements with other Name
                // values are ignored.
                if (child.Attributes["Name"].Value == "KodKraju")
                {
                    KodKraju = child.Attributes["Value"].Value;

                }
                else if (child.Attributes["Name"].Value == "Miesiac")
                {

                    Miesiac = child.Attributes["Value"].Value;
                }
                else if (child.Attributes["Name"].Value == "Diety")
                {
                    // A decimal comma becomes a dot before parsing with the invariant culture, so
                    // "12,5" and "12.5" both give 12.5.
                    Diety = Convert.ToDouble(child.Attributes["Value"].Value.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);

                }
                else if (child.Attributes["Name"].Value == "Czas")
                {
                    Czas = Tools.KonwertujCzas(child.Attributes["Value"].Value);

                }
            }
        }

        internal void GetTagNameValue(string tagName, XmlNodeList listNode)
        {
            // Any other tag name leaves the object unchanged.
            if (tagName == "Pola")
            {
                foreach (XmlNode child in listNode)
                {

                    this.GetTagNameValue(child, child.InnerText);
                }
            }
        }

    }


}
