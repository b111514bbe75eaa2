/*
 * An analytics event for a purchase, carrying price, currency, quantity, product, transaction,
 * receipt and store alongside its definition. Providers read these fields directly: the AWS
 * provider builds a monetization event from them and the Adjust provider sends ItemPrice as
 * revenue.
 */
using System;

namespace Poker.Client.Analytics
{
    public class AnalyticsEconomyEvent : AnalyticsEvent
    {
        public readonly double ItemPrice;
		public readonly double ItemPriceInCents;
        public readonly String FormattedPrice;
        public readonly String Currency;
        public readonly double ItemQuantity;
        public readonly String ProductId;
        public readonly String TransactionId;
        public readonly String Receipt;
        public readonly String Store;

        /// <summary>
        /// Only the definition goes to the base constructor, so IdPostfix is always empty.
        /// ItemPrice and ItemPriceInCents are stored as passed, with no check that they agree.
        /// </summary>
        public AnalyticsEconomyEvent(AnalyticsEventDef def, double itemPrice, double itemPriceInCents, string formattedPrice, string currency, double itemQuantity, string productId, string transactionId, string receipt, string store) : base(def)
        {
            ItemPrice = itemPrice;
            ItemPriceInCents = itemPriceInCents;
            FormattedPrice = formattedPrice;
            Currency = currency;
            ItemQuantity = itemQuantity;
            ProductId = productId;
            TransactionId = transactionId;
            Receipt = receipt;
            Store = store;
        }

        /// <summary>
        /// Receipt is left out of the log string.
        /// </summary>
        public override string ToString()
        {
            string eventString = base.ToString();

            eventString = eventString + " (Price:" + ItemPrice + ") (PriceInCents:" + ItemPriceInCents + ") (FormattedPrice:" + FormattedPrice + ") (Currency:" + Currency + ") " +
                "(Quantity:" + ItemQuantity + ") (ProductID:" + ProductId + ") (TransactionID:" + TransactionId + ") (Store:" + Store +")";

            return eventString;
        }
    }
}
