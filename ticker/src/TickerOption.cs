/*
 * Ticker option choices; RSS is zero and the rest follow in order.
 */
namespace ticker
{
    enum TickerOption { RSS = 0, Quotes, RandomAllRss, RandomWithStocksHeadlines, AllRssInOrder }
}
