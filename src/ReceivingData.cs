using System;
using Symbol.MT2000.UserInterface;

namespace SIS {
    /// <summary>
    /// Holds receiving data: the fields of a PO line, sent under its own program name.
    /// </summary>
    public class ReceivingData : POData {

        /// <summary>
        /// This is the program name sent as the first field of every receiving line.
        /// </summary>
        public override String Program {
            get { return "RECEIVING"; }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public ReceivingData() {
        }
        /// <summary>
        /// Used when a line could not be sent. It stores the raw texts as entered, untrimmed.
        /// </summary>
        public ReceivingData(ListForm Form, String PO, String Article, String Quantity)
            : base(Form, PO, Article, Quantity) {
        }
    }
}
