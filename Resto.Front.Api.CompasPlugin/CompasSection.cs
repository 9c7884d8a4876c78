/*
 * Plain property bags with no logic of their own: one pairs a section's id and name with its table
 * objects from the front API, the other holds an order's number, tables, guest, status, total,
 * products and error text.
 */
using System;
using System.Collections.Generic;

namespace Resto.Front.Api.CompasPlugin
{
    public class CompasSection
    {
        public Guid id { get; set; }
        public string name { get; set; }
        public List<Resto.Front.Api.V5.Data.Organization.Sections.ITable> tables { get; set; }
    }


    public class CompasOrder
    {
        public Guid id { get; set; }
        public int number { get; set; }
        public int[] tablenumbers { get; set; }
        public string guest { get; set; }
        public string status { get; set; }
        public decimal totalsum { get; set; }
        public List<OrderProductItem> products { get; set; }
        public string error { get; set; }
        public bool is_banquet { get; set; }
        public string waiter_name { get; set; }
        /// <summary>
        /// Nullable, so unlike id it can hold no value at all.
        /// </summary>
        public Guid? water_id { get; set; }
    }
}
