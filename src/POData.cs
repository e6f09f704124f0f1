/*
 * Carries one purchase-order entry as a Data record: the list form it came from, plus the order,
 * article and quantity as plain strings.
 */
using System;
using Symbol.MT2000.UserInterface;

namespace SIS {
    /// <summary>
    /// Holds PO data
    /// </summary>
    public class POData : Data {

        // Order-specific data
        private ListForm form;
        private String po;
        private String article;
        private String quantity;

        // Property accessors
        public ListForm Form {
            get { return this.form; }
            set { this.form = value; }
        }
        /// <summary>
        /// Always returns "PO", whatever the fields hold, so a record built with all-null fields
        /// still gives the program name.
        /// </summary>
        public override String Program {
            get { return "PO"; }
        }
        public String PO {
            get { return this.po; }
            set { this.po = value; }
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
        public POData() {
        }
        /// <summary>
        /// Stores each value as given, with no checks; null or empty strings are kept, and the
        /// quantity stays text rather than a number.
        /// </summary>
        public POData(ListForm Form, String PO, String Article, String Quantity) {
            this.Form = Form;
            this.PO = PO;
            this.Article = Article;
            this.Quantity = Quantity;
        }
    }
}
