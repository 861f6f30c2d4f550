/*
 * Names each quote field a source can fill. DelayedPrice starts at 1, so the default value 0 names
 * no item.
 */
namespace ticker.Quotes
{
    public enum QuoteItem { DelayedPrice = 1, RealTimePrice, PE, Div,
        DivYield, CompanyName, CompanyDescription, PEG,
        PB, Volume, AvgVolume, PrevClose, High, Low, Change,
        PercentChange, MarketCap, SharesOut,
        High52, Low52, SMA20, SMA50, SMA200,
        IntraDayTinyGraph, EPS, ForwardPE, MultiStocksQuote,
        Sector, Industry, ShortRatio, PriceToSales, Ticker,
        Bid, BidSize, Ask, AskSize, Exchange, ExchangeTimeZone,
        Open
    }
}
