using System.Collections.Generic;

namespace ticker.Quotes
{
    /// <summary>
    /// Generic interface for each of the source available for information
    /// </summary>
    public interface IQuoteSource
    {
        /// <summary>
        /// Tells whether this source can supply the given item.
        /// </summary>
        bool IsFieldSupported(QuoteItem item);
        /// <summary>
        /// Tells whether the ticker can be quoted by this source.
        /// </summary>
        bool TryStock(string ticker);
        // Returns One quote result, allowing the caller to call different methods with different item collections
        QuoteResult GetQuote(string ticker, IEnumerable<QuoteItem> itemsToGet);
        // Returns many results
        Dictionary<string, QuoteResult> GetQuotes(IEnumerable<string> tickers, IEnumerable<QuoteItem> itemsToGet);
        // Accepts One ticker and Returns the delayed Price
        decimal GetDelayedPrice(string ticker);
        // Accepts an Enumerator of tickers (array or collection) and returns a collection of delayed values
        IEnumerable<decimal> GetDelayedPrices(IEnumerable<string> tickers);
    }

    /// <summary>
    /// Generic Class factory that is able to create one quote source by its name. Also gives the source name
    /// </summary>
    public interface IQuoteSourceFactory
    {
        /// <summary>
        /// Name used to identify and choose this source.
        /// </summary>
        string SourceName { get; }
        IQuoteSource CreateClass();
    }
}
