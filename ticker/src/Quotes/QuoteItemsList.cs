/*
 * A named list type that collects QuoteItem values.
 */
using System.Collections.Generic;

namespace ticker.Quotes
{
    public class QuoteItemsList : List<QuoteItem>
    {
    }
}
