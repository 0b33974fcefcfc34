/*
 * Defines the values passed between the posting classes and their callers: per-listing results,
 * the action choice, verification-code requests and user-facing messages.
 */
using System;
using System.Drawing;

namespace HouseClient
{
    /// <summary>
    /// 一条房源的处理结果
    /// </summary>
    public class HousePostStatus
    {
        public bool Success { get; private set; }

        /// <summary>
        /// 成功时为房源地址或提示，失败时为原因
        /// </summary>
        public string Message { get; private set; }

        /// <summary>
        /// 房源在网站上的编号
        /// </summary>
        public string DataRefId { get; private set; }

        /// <summary>
        /// The properties have private setters, so this is the only way to build a status.
        /// </summary>
        public static HousePostStatus Create(bool success, string message, string dataRefId)
        {
            return new HousePostStatus { Success = success, Message = message, DataRefId = dataRefId };
        }
    }

    /// <summary>
    /// DoNext treats Post and any undefined value alike, running PostHouseData.
    /// </summary>
    public enum HousePostAction
    {
        Post,
        Delete,
        Refresh
    }

    /// <summary>
    /// 请用户输入验证码
    /// </summary>
    public class InputImageCodeArgs : EventArgs
    {
        /// <summary>
        /// Sender lets a handler reach back to the posting object, for instance to call
        /// InputImageCodeCallback or ReGetImageCode.
        /// </summary>
        public InputImageCodeArgs(HousePostBase sender, Image image, string message)
        {
            Sender = sender;
            Image = image;
            Message = message;
        }

        public HousePostBase Sender { get; private set; }

        public Image Image { get; private set; }

        public string Message { get; private set; }
    }

    public static class StringResource
    {
        public const string FormError = "网站页面已改变，无法识别";
        public const string LoginErrorUser = "用户名或密码错误";
        public const string NotSupportDelete = "该网站不支持删除房源";
        public const string NotSupportRefresh = "该网站不支持刷新房源";
    }
}
