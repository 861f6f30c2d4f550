/*
 * Kinds of ticking item; RssPost is zero and the others follow in order.
 */
namespace ticker
{
    public enum TickingItemType { RssPost = 0, Icon, QuoteValue, QuoteChange, QuoteValueAndChange, QuoteTickerName }
}
