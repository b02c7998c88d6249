/*
 * Plain holder for an Operator's integer Cod, integer Parola and string Nume, each a read-write
 * property over a private field with no validation.
 */
namespace NorsaRia.Utils
{
    public class Operator
    {
        private int cod;
        private int parola;
        private string nume;

        public int Cod
        {
            get { return cod; }
            set { cod = value; }
        }

        public int Parola
        {
            get { return parola; }
            set { parola = value; }
        }

        public string Nume
        {
            get { return nume; }
            set { nume = value; }
        }
    }
}
