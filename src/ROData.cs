using System;
using Symbol.MT2000.UserInterface;

namespace SIS {
    /// <summary>
    /// Holds repair order data
    /// </summary>
    public class ROData : Data {

        // Order-specific data
        private ListForm form;
        private String technician;
        private String ro;
        private String article;
        private String quantity;

        // Property accessors
        public ListForm Form {
            get { return this.form; }
            set { this.form = value; }
        }
        /// <summary>
        /// This is the program name sent as the first field of every RO line.
        /// </summary>
        public override String Program {
            get { return "RO"; }
        }
        public String Technician {
            get { return this.technician; }
            set { this.technician = value; }
        }
        public String RO {
            get { return this.ro; }
            set { this.ro = value; }
        }
        public String Article {
            get { return this.article; }
            set { this.article = value; }
        }
        public String Quantity {
            get { return this.quantity; }
            set { this.quantity = value; }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public ROData() {
        }
        /// <summary>
        /// Used when a line could not be sent. It stores the raw texts as entered, untrimmed.
        /// </summary>
        public ROData(ListForm Form, String Technician, String RO, String Article, String Quantity) {
            this.Form = Form;
            this.Technician = Technician;
            this.RO = RO;
            this.Article = Article;
            this.Quantity = Quantity;
        }
    }
}
