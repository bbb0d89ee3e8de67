/*
 * Enums whose members carry SailPlay's parameter names in Description attributes. ToParamName
 * reads the attribute, so the clients can key requests by enum and still send the wire names.
 */
using System;
using System.ComponentModel;
using System.Reflection;

namespace Clients.SailPlay.Params
{
    /// <summary>How a user is named in a request.</summary>
    public enum UserIdParam
    {
        [Description("user_phone")] Phone,
        /// <summary>
        /// Card and IikoCardId both map to "origin_user_id", so they differ only on this side of a
        /// request.
        /// </summary>
        [Description("origin_user_id")] Card,
        [Description("origin_user_id")] IikoCardId
    }

    public enum FromUserParam
    {
        [Description("from_user_phone")] Phone,
        [Description("from_origin_user_id")] Card
    }

    public enum ToUserParam
    {
        [Description("to_user_phone")] Phone,
        [Description("to_origin_user_id")] Card
    }

    public enum CalcParam
    {
        [Description("cart")] Cart,
        [Description("promocodes")] Promocodes,
        [Description("test")] Test,
        [Description("user_phone")] Phone,
        [Description("origin_user_id")] IikoCardId
    }

    public enum CreatePurchaseParam
    {
        [Description("cart")] Cart,
        /// <summary>
        /// VendorCode goes out as "order_num".
        /// </summary>
        [Description("order_num")] VendorCode,
        [Description("points_spent")] PointsSpent,
        [Description("promocodes")] Promocodes,
        [Description("test")] Test
    }

    public enum UpdateUserParam
    {
        [Description("first_name")] FirstName,
        [Description("last_name")] LastName,
        [Description("middle_name")] MiddleName,
        [Description("birth_date")] Birthday,
        [Description("sex")] Gender
    }

    /// <summary>
    /// ToParamName looks up the member's field by name. A value that names no member, such as
    /// (UserIdParam)7, finds no field and throws a NullReferenceException; so does a member without
    /// a Description.
    /// </summary>
    public static class ParamExtensions
    {
        /// <summary>SailPlay's name of the parameter.</summary>
        public static string ToParamName(this Enum param) =>
            param.GetType().GetField(param.ToString()).GetCustomAttribute<DescriptionAttribute>().Description;
    }
}
