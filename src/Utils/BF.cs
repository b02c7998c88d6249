/*
 * Plain data holder for four read-write values: the strings Numar, Factura and Client and the
 * integer Casa. Each property reads and writes its private backing field directly, with no checks
 * or defaults beyond the type defaults.
 */
namespace NorsaRia.Utils
{
    public class BF
    {
        private string numar;
        private int casa;
        private string factura;
        private string client;

        public string Numar
        {
            get { return numar; }
            set { numar = value; }
        }

        public int Casa
        {
            get { return casa; }
            set { casa = value; }
        }

        public string Factura
        {
            get { return factura; }
            set { factura = value; }
        }

        public string Client
        {
            get { return client; }
            set { client = value; }
        }
    }
}
