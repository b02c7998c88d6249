using System.Collections.Generic;

namespace NorsaRia.Utils
{
    /// <summary>
    /// Turns the six Datecs status bytes into Romanian messages. Bits not in the table are
    /// ignored.
    /// </summary>
    public static class DatecsStatusMessage
    {
        private enum Kind
        {
            Error,
            Warning,
            Comment
        }

        private struct StatusBit
        {
            public readonly int Byte;
            public readonly int Bit;
            public readonly Kind Kind;
            public readonly string Text;

            public StatusBit(int b, int bit, Kind kind, string text)
            {
                Byte = b;
                Bit = bit;
                Kind = kind;
                Text = text;
            }
        }

        /// <summary>
        /// In byte then bit order, which is also the order of the messages.
        /// </summary>
        private static readonly StatusBit[] Bits = new StatusBit[]
        {
            new StatusBit(0, 0, Kind.Error, "Eroare de sintaxa."),
            new StatusBit(0, 1, Kind.Error, "Comanda invalida."),
            new StatusBit(0, 2, Kind.Warning, "Ceasul nu este setat."),
            new StatusBit(0, 4, Kind.Error, "Eroare mecanism de imprimare."),
            new StatusBit(0, 6, Kind.Error, "Capac deschis."),
            new StatusBit(1, 0, Kind.Error, "Depasire la executia comenzii."),
            new StatusBit(1, 1, Kind.Error, "Comanda nu este permisa in modul curent."),
            new StatusBit(2, 0, Kind.Error, "Lipsa hartie."),
            new StatusBit(2, 1, Kind.Warning, "Hartia este pe terminate."),
            new StatusBit(2, 2, Kind.Error, "Jurnalul electronic este plin."),
            new StatusBit(2, 3, Kind.Comment, "Bon fiscal deschis."),
            new StatusBit(2, 4, Kind.Warning, "Jurnalul electronic este aproape plin."),
            new StatusBit(2, 5, Kind.Comment, "Bon nefiscal deschis."),
            new StatusBit(4, 0, Kind.Error, "Eroare la accesarea memoriei fiscale."),
            new StatusBit(4, 3, Kind.Warning, "Memoria fiscala are loc pentru mai putin de 60 de rapoarte."),
            new StatusBit(4, 4, Kind.Error, "Memoria fiscala este plina.")
        };

        /// <summary>
        /// Bit 0 is the lowest bit.
        /// </summary>
        public static bool GetStatusBit(byte b, int bit)
        {
            return bit >= 0 && bit <= 7 && (b & (1 << bit)) != 0;
        }

        /// <summary>
        /// Adds the text of every known set bit to errors, warnings or comments and returns true
        /// when at least one error bit is set. A null or short status array adds nothing for the
        /// missing bytes.
        /// </summary>
        public static bool GetError(byte[] status, List<string> errors, List<string> warnings, List<string> comments)
        {
            bool hasError = false;
            if (status == null)
            {
                return false;
            }

            foreach (StatusBit sb in Bits)
            {
                if (sb.Byte >= status.Length || !GetStatusBit(status[sb.Byte], sb.Bit))
                {
                    continue;
                }

                switch (sb.Kind)
                {
                    case Kind.Error:
                        hasError = true;
                        if (errors != null)
                        {
                            errors.Add(sb.Text);
                        }
                        break;
                    case Kind.Warning:
                        if (warnings != null)
                        {
                            warnings.Add(sb.Text);
                        }
                        break;
                    default:
                        if (comments != null)
                        {
                            comments.Add(sb.Text);
                        }
                        break;
                }
            }

            return hasError;
        }
    }
}
