/*
 * Message shapes: a Request carries an action with optional table, order, discount card and
 * amount, and a Response carries success, data and error_message.
 */
using System;

namespace Resto.Front.Api.CompasPlugin
{
    public class Request
    {
        public string action { get; set; }
        public Guid? tableId { get; set; }
        public Guid? orderId { get; set; }
        public string discountCard { get; set; }
        public decimal? amount { get; set; }
    }

    public class Response
    {
        public bool success { get; set; }
        public object data { get; set; }
        public string error_message { get; set; }
    }
}
