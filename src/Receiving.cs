using System;
using Symbol.MT2000.UserInterface;

namespace SIS {
    /// <summary>
    /// Screen used to receive goods against a purchase order. It is the PO screen sending and
    /// queuing its lines as RECEIVING.
    /// </summary>
    public class Receiving : POScreen {

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="listForm">The parent form for this screen.</param>
        public Receiving(ListForm listForm)
            : base(listForm) {
        }

        protected override String TitleText {
            get { return Properties.Resources.strReceivingScreenTitle; }
        }
        internal override Utils.Function Function {
            get { return Utils.Function.RECEIVING; }
        }
        protected override Data CreateData(String po, String article, String quantity) {
            return new ReceivingData(listForm, po, article, quantity);
        }
    }
}
