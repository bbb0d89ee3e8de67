// Stand-in for iikoFront's plug-in API (Resto.Front.Api): the data types that this project reads.
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Resto.Front.Api.Data.Assortment
{
    public interface IProduct
    {
        Guid Id { get; }
        string Number { get; }
        string Name { get; }
        decimal Price { get; }
    }

    public interface IProductGroupModifier
    {
        string Name { get; }
    }
}

namespace Resto.Front.Api.Data.Orders
{
    using Resto.Front.Api.Data.Assortment;
    using Resto.Front.Api.Data.Payments;
    using Resto.Front.Api.Editors.Stubs;

    public enum OrderStatus
    {
        New,
        Bill,
        Closed,
        Deleted
    }

    public interface IOrder : IOrderStub
    {
        int Number { get; }
        OrderStatus Status { get; }
        int Revision { get; }
        IReadOnlyList<IOrderProductItem> Items { get; }
        IReadOnlyList<IOrderGuestItem> Guests { get; }
        IReadOnlyList<IPaymentItem> Payments { get; }
        IReadOnlyList<Guid> CustomerIds { get; }
        IIikoCard51OrderInfo IikoCard51Info { get; }
    }

    public interface IOrderProductItem
    {
        Guid Id { get; }
        IProduct Product { get; }
        decimal Amount { get; }
        decimal Price { get; }
        decimal Cost { get; }
    }

    public interface IOrderGuestItem
    {
        Guid Id { get; }
        string Name { get; }
    }

    public interface IIikoCard51OrderInfo
    {
        string Coupon { get; }
    }

    public interface IPaymentItem
    {
        Guid Id { get; }
        decimal Sum { get; }
        IPaymentType Type { get; }
    }
}

namespace Resto.Front.Api.Data.Payments
{
    public interface IPaymentType
    {
        Guid Id { get; }
        string Name { get; }
    }

    public interface IPaymentDataContext
    {
        string GetCustomData();
    }

    public class ExternalPaymentItemAdditionalData
    {
        public string CustomData { get; set; }
    }
}

namespace Resto.Front.Api.Data.Brd
{
    public interface IClient
    {
        Guid Id { get; }
        string Name { get; }
        string CardNumber { get; }
        IReadOnlyList<IPhone> Phones { get; }
    }

    public interface IPhone
    {
        string Value { get; }
        bool IsMain { get; }
    }

    public class PhoneDto
    {
        public string PhoneValue { get; set; }
        public bool IsMain { get; set; }
    }
}

namespace Resto.Front.Api.Data.Security
{
    public interface ICredentials
    {
    }

    public interface IUser
    {
        Guid Id { get; }
        string Name { get; }
    }
}

namespace Resto.Front.Api.Data.Common
{
    public sealed class EntityChangedEventArgs<T>
    {
        public EntityChangedEventArgs(T entity) => Entity = entity;

        public T Entity { get; }
    }
}

namespace Resto.Front.Api.Data.Organization
{
    public interface IPointOfSale
    {
    }
}

namespace Resto.Front.Api.Data.Device
{
    public interface ICashRegisterInfo
    {
    }
}

namespace Resto.Front.Api.Data.Device.Tasks
{
    public class ChequeTask
    {
        public Guid OrderId { get; set; }
    }

    public class CashRegisterChequeExtensions
    {
    }
}

namespace Resto.Front.Api.Data.Device.Results
{
    using Resto.Front.Api.Data.Print;

    public class PostResult
    {
    }

    public class BeforeDoCheckActionResult
    {
        public List<Document> AfterCheque { get; set; }
    }
}

namespace Resto.Front.Api.Data.Print
{
    public class Document
    {
        public XElement Markup { get; set; }
    }
}
