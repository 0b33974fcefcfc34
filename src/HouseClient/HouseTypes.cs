/*
 * Declares the listing classification enums and the small layout and image records that HouseData
 * holds.
 */
using System;

namespace HouseClient
{
    /// <summary>
    /// 房源类型：出售或出租
    /// </summary>
    public enum HouseDataType
    {
        Sell,
        Rent,
        /// <summary>
        /// SaleData, SecondHand and 出售 are aliases of Sell, and 出租 of Rent, so comparisons treat
        /// each alias as that one value.
        /// </summary>
        SaleData = Sell,
        SecondHand = Sell,
        出售 = Sell,
        出租 = Rent
    }

    /// <summary>
    /// 物业类型
    /// </summary>
    public enum HouseDataSubType
    {
        Apartment,
        Villa,
        Office,
        Shop,
        /// <summary>
        /// These Chinese names and SingleStore are aliases too; SubTypeName in HouseData maps the
        /// values back to Chinese labels.
        /// </summary>
        普通住宅 = Apartment,
        别墅 = Villa,
        写字楼 = Office,
        SingleStore = Shop
    }

    /// <summary>
    /// Mortgaged is the only defined flag; test for it with HasFlag or a bitwise and.
    /// </summary>
    [Flags]
    public enum HouseExtType
    {
        None = 0,
        /// <summary>
        /// 按揭
        /// </summary>
        Mortgaged = 1
    }

    /// <summary>
    /// 户型
    /// </summary>
    public class HouseType
    {
        public int RoomCount { get; set; }

        public int OfficeCount { get; set; }

        public int ToiletCount { get; set; }

        public int CookroomCount { get; set; }

        public int BalconyCount { get; set; }
    }

    /// <summary>
    /// 房源图片
    /// </summary>
    public class HouseImage
    {
        public string Title { get; set; }

        /// <summary>
        /// 本地文件
        /// </summary>
        public string LocalImage { get; set; }
    }
}
