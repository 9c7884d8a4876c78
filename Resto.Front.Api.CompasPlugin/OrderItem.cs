/*
 * Order lines in JSON shape: an OrderItem carries id, name, price, amount and total, and a product
 * line adds a comment and modificators.
 */
using System;
using System.Collections.Generic;

namespace Resto.Front.Api.CompasPlugin
{
    public class OrderItem
    {
        public Guid id { get; set; }
        public string name { get; set; }
        public decimal price { get; set; }
        public decimal amount { get; set; }
        public decimal total { get; set; }
    }

    public class OrderProductItem : OrderItem
    {
        public string comment { get; set; }
        public List<OrderItem> modificators { get; set; }
    }
}
