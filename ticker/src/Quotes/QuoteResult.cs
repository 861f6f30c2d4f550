using System;
using System.Collections.Generic;

namespace ticker.Quotes
{
    /// <summary>
    /// The items one source gave for one ticker, each stored under its QuoteItem.
    /// </summary>
    public class QuoteResult : Dictionary<QuoteItem, object>
    {
        /// <summary>
        /// Throws when the source gave no DelayedPrice item.
        /// </summary>
        public decimal DelayedPrice
        {
            get { return Convert.ToDecimal(this[QuoteItem.DelayedPrice]); }
        }
    }
}
