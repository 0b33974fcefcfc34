/*
 * Models one listing as the site posting classes read it, with nested objects for layout, floors,
 * rent terms, property-specific facilities and images. The read-only properties turn stored fields
 * into site-ready text: the description without markup, a property-kind label, one-character
 * fitment and orientation forms, and payment terms in two wordings.
 */
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;

using HouseClient;
using HouseCommon.Model;
using Openlab.Utils;

namespace HousePostCommon.Model
{
    /// <summary>
    /// 房源数据
    /// </summary>
    public class HouseData
    {
        /// <summary>
        /// Every nested object and list is created here, so callers can write into RentData.Payment
        /// or AllImages straight away; Traffic starts empty rather than null.
        /// </summary>
        public HouseData()
        {
            Traffic = string.Empty;
            HouseType = new HouseType();
            HouseFloor = new HouseFloor();
            RentData = new RentData();
            OfficeData = new OfficeData();
            ShopData = new ShopData();
            VillaData = new VillaData();
            AllImages = new List<HouseImage>();
        }

        /// <summary>
        /// 房源在网站上的编号
        /// </summary>
        public string DataRefId { get; set; }

        public HouseDataType DataType { get; set; }

        public HouseDataSubType SubType { get; set; }

        public HouseExtType HouseExtType { get; set; }

        public string Title { get; set; }

        /// <summary>
        /// 描述，可含 HTML
        /// </summary>
        public string Content { get; set; }

        /// <summary>
        /// 价格：出售为万元，出租为元/月
        /// </summary>
        public double Price { get; set; }

        public double BuildArea { get; set; }

        public double UseArea { get; set; }

        /// <summary>
        /// 建成年份
        /// </summary>
        public int HouseAge { get; set; }

        /// <summary>
        /// 区域
        /// </summary>
        public string Wymc { get; set; }

        /// <summary>
        /// 片区
        /// </summary>
        public string CommName { get; set; }

        /// <summary>
        /// 小区名称
        /// </summary>
        public string AreaName { get; set; }

        public string Address { get; set; }

        /// <summary>
        /// 装修，如 精装修
        /// </summary>
        public string Fitment { get; set; }

        /// <summary>
        /// 朝向，如 南北通透
        /// </summary>
        public string HouseOri { get; set; }

        /// <summary>
        /// 房屋性质
        /// </summary>
        public string Jyxz { get; set; }

        /// <summary>
        /// 建筑结构
        /// </summary>
        public string Jzjg { get; set; }

        /// <summary>
        /// 产权
        /// </summary>
        public string Privilege { get; set; }

        /// <summary>
        /// 交通、特色，逗号分隔
        /// </summary>
        public string Traffic { get; set; }

        /// <summary>
        /// 已落户
        /// </summary>
        public bool IsResidence { get; set; }

        public bool IsOverFiveYear { get; set; }

        /// <summary>
        /// 其他类房源
        /// </summary>
        public bool IsOtherHouse { get; set; }

        public HouseType HouseType { get; set; }

        public HouseFloor HouseFloor { get; set; }

        public RentData RentData { get; set; }

        public OfficeData OfficeData { get; set; }

        public ShopData ShopData { get; set; }

        public VillaData VillaData { get; set; }

        public List<HouseImage> AllImages { get; set; }

        /// <summary>
        /// 去掉标签的描述
        /// </summary>
        public string ContentText
        {
            // Tags are removed before entities are decoded, so '<p>A&amp;B</p>' becomes 'A&B';
            // decoding first would turn an escaped '&lt;b&gt;' into a tag and strip it too. A null
            // Content gives an empty string.
            get { return WebUtility.HtmlDecode(Regex.Replace(Content ?? string.Empty, "<[^>]*>", string.Empty)); }
        }

        public string SubTypeName
        {
            get
            {
                // Apartment and any value without its own case fall to the default label 普通住宅.
                switch (SubType)
                {
                    case HouseDataSubType.Villa:
                        return "别墅";
                    case HouseDataSubType.Office:
                        return "写字楼";
                    case HouseDataSubType.Shop:
                        return "商铺";
                    default:
                        return "普通住宅";
                }
            }
        }

        /// <summary>
        /// 装修简称：毛、简、中、精、豪
        /// </summary>
        public string ShortGanjiFitmentType
        {
            // Takes the first of the five characters found anywhere in Fitment: '精装修' gives '精',
            // and text with none of them gives an empty string.
            get { return Regex.Match(Fitment ?? string.Empty, "[毛简中精豪]").Value; }
        }

        /// <summary>
        /// 朝向简称，如 南、南北
        /// </summary>
        public string ShortHouseOri
        {
            // Keeps only the compass characters in their original order, so '南北通透' gives '南北' and
            // a null HouseOri gives an empty string.
            get { return Regex.Replace(HouseOri ?? string.Empty, "[^东南西北]", string.Empty); }
        }
    }

    /// <summary>
    /// 楼层
    /// </summary>
    public class HouseFloor
    {
        /// <summary>
        /// 所在楼层
        /// </summary>
        public int ProFloor { get; set; }

        /// <summary>
        /// 总楼层
        /// </summary>
        public int FloorNum { get; set; }
    }

    /// <summary>
    /// 出租数据
    /// </summary>
    public class RentData
    {
        /// <summary>
        /// Payment and HouseHave start non-null so rent posting code can read them without checks.
        /// </summary>
        public RentData()
        {
            Payment = new Payment();
            HouseHave = new List<string>();
        }

        public RentType RentType { get; set; }

        public string RentTypeString
        {
            // Only Share maps to 合租; Rent and any other value read as 整租.
            get { return RentType == RentType.Share ? "合租" : "整租"; }
        }

        public Payment Payment { get; set; }

        /// <summary>
        /// 配套设施
        /// </summary>
        public List<string> HouseHave { get; set; }

        /// <summary>
        /// 合租要求
        /// </summary>
        public string Restrict { get; set; }

        /// <summary>
        /// 合租房间
        /// </summary>
        public string Room { get; set; }
    }

    /// <summary>
    /// 付款方式：付几押几
    /// </summary>
    public class Payment
    {
        public int PayNum { get; set; }

        public int DepositNum { get; set; }

        /// <summary>
        /// 如 押一付三
        /// </summary>
        public string ToGanjiString()
        {
            // CovertIntToToUpper writes 0 to 10 as Chinese numerals and other counts as digits, so
            // DepositNum 1 and PayNum 3 give '押一付三', while DepositNum 12 with PayNum 3 gives
            // '押12付三'.
            return "押" + CrawlHelper.CovertIntToToUpper(DepositNum) + "付" + CrawlHelper.CovertIntToToUpper(PayNum);
        }

        /// <summary>
        /// 如 押1付3
        /// </summary>
        public string To58String()
        {
            // Same deposit-then-pay order as ToGanjiString, but always in digits: DepositNum 1 and
            // PayNum 3 give '押1付3'.
            return "押" + DepositNum + "付" + PayNum;
        }
    }

    /// <summary>
    /// OfficeData, ShopData and VillaData each carry only a facility list, created empty by their
    /// constructors.
    /// </summary>
    public class OfficeData
    {
        public OfficeData()
        {
            BaseService = new List<string>();
        }

        public List<string> BaseService { get; set; }
    }

    public class ShopData
    {
        public ShopData()
        {
            BaseService = new List<string>();
        }

        public List<string> BaseService { get; set; }
    }

    public class VillaData
    {
        public VillaData()
        {
            HaveList = new List<string>();
        }

        public List<string> HaveList { get; set; }
    }
}
