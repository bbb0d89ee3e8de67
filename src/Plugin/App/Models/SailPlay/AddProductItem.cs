using System;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;

namespace Plugin.App.Models.SailPlay
{
    /// <summary>A dish that a button adds to the order; an empty item is an empty place.</summary>
    public class AddProductItem
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public decimal Price { get; set; }
        /// <summary>
        /// The item carries the credentials and operation service used when its dish is added to
        /// Order.
        /// </summary>
        public ICredentials Credentials { get; set; }
        public IOperationService OperationService { get; set; }
        public IOrder Order { get; set; }
    }
}
