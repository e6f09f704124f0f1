/*
 * Holds the values one inventory entry needs: the list form it came from, an article and a
 * quantity, plus a fixed program tag "INVENTORY" from the abstract Data base. The inventory screen
 * reads the tag when sending and stores these objects in the batch list when a send fails.
 */
namespace SIS
{
    public abstract class Data
    {
        public abstract string Program { get; }
    }

    public class InventoryData : Data
    {
        private Symbol.MT2000.UserInterface.ListForm form;
        private string article;
        private string quantity;
        public Symbol.MT2000.UserInterface.ListForm Form
        {
            get { return form; }
            set { form = value; }
        }
        public override string Program
        {
            // Constant per subclass; the inventory screen builds a throwaway instance only to read
            // this value.
            get { return "INVENTORY"; }
        }
        public string Article
        {
            get { return article; }
            set { article = value; }
        }
        public string Quantity
        {
            get { return quantity; }
            set { quantity = value; }
        }

        public InventoryData()
        { }

        public InventoryData(Symbol.MT2000.UserInterface.ListForm Form, string Article, string Quantity)
        {
            this.Form = Form;
            this.Article = Article;
            this.Quantity = Quantity;
        }
    }   
}
