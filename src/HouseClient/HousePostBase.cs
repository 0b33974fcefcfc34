/*
 * Drives one site's listing work: a subclass implements login and the per-listing actions, and
 * this class feeds it listings one at a time from a queue. Login stores the account and calls
 * LoginProc, which reports back through LoginCallback. Start queues the listings and calls DoNext,
 * which dequeues one, records it as CurrentHouseData and dispatches it by action. The subclass
 * ends each listing with ItemPostStop or PostNext, which raises ItemCompleted and moves on, and
 * Finished is raised once the queue is empty.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

using HouseCommon.Model;
using HousePostCommon.Model;

namespace HouseClient
{
    /// <summary>
    /// 网站发布基类：登录，再依次发布、删除或刷新房源。全部在调用者的线程上运行，结果由事件报告。
    /// </summary>
    public abstract class HousePostBase
    {
        protected bool _isLogin = false;
        protected Random _ran = new Random();

        /// <summary>
        /// Listings waiting to be processed; the queue persists between Start calls, so items left
        /// from an earlier run come before newly added ones.
        /// </summary>
        private readonly Queue<HouseData> items = new Queue<HouseData>();
        /// <summary>
        /// One action applies to every queued item, so calling Start again before Finished also
        /// changes the action for items still waiting.
        /// </summary>
        private HousePostAction action;

        protected HousePostBase(Encoding encoding)
        {
            PostHelper = new HousePostHelper(encoding);
            CodeMinLength = 4;
        }

        /// <summary>
        /// 登录结束：是否成功，失败原因
        /// </summary>
        public event Action<bool, string> LoginCompleted;

        /// <summary>
        /// 一条房源处理结束
        /// </summary>
        public event Action<HouseData, HousePostStatus> ItemCompleted;

        /// <summary>
        /// 全部房源处理结束
        /// </summary>
        public event Action Finished;

        /// <summary>
        /// 需要用户输入验证码，用 InputImageCodeCallback 回答
        /// </summary>
        public event Action<InputImageCodeArgs> InputImageCode;

        public HousePostHelper PostHelper { get; private set; }

        public SiteUser CurrentSiteUser { get; private set; }

        public HouseData CurrentHouseData { get; private set; }

        public string CurUrl { get; set; }

        /// <summary>
        /// 当前房源在网站上的编号
        /// </summary>
        public string CurDataRefId { get; private set; }

        /// <summary>
        /// 验证码最短长度
        /// </summary>
        public int CodeMinLength { get; protected set; }

        /// <summary>
        /// 验证码结果的回调
        /// </summary>
        protected Action<bool, string> InputImageCodeCallbackHandler { get; set; }

        protected string MobileNo
        {
            get { return HouseGlobal.CurrentUser.Mobile; }
        }

        protected string DisplayName
        {
            get { return HouseGlobal.CurrentUser.DisplayName; }
        }

        /// <summary>
        /// _isLogin is reset before LoginProc runs, so it stays false until the subclass calls
        /// LoginCallback with success.
        /// </summary>
        public void Login(SiteUser user)
        {
            CurrentSiteUser = user;
            _isLogin = false;
            LoginProc();
        }

        /// <summary>
        /// 依次处理房源
        /// </summary>
        public void Start(HousePostAction action, IEnumerable<HouseData> data)
        {
            this.action = action;
            foreach (HouseData item in data)
            {
                items.Enqueue(item);
            }
            DoNext();
        }

        public abstract bool CheckLogin();

        protected abstract void LoginProc();

        protected abstract void PostHouseData();

        /// <summary>
        /// By default the listing is reported as failed with a not-supported message and the next
        /// one starts; RefreshHouseData does the same.
        /// </summary>
        protected virtual void DeleteHouseData()
        {
            PostNext(StringResource.NotSupportDelete);
        }

        protected virtual void RefreshHouseData()
        {
            PostNext(StringResource.NotSupportRefresh);
        }

        protected virtual bool RemoteDeleteHouseData()
        {
            return false;
        }

        public virtual Image ReGetImageCode()
        {
            return null;
        }

        /// <summary>
        /// Calls back synchronously with whatever the parameterless overload returns, which is null
        /// unless a subclass overrides it.
        /// </summary>
        public virtual void ReGetImageCode(Action<Image> callback)
        {
            callback(ReGetImageCode());
        }

        /// <summary>
        /// 用户输入的验证码
        /// </summary>
        public virtual void InputImageCodeCallback(string imageCode, Action<bool, string> callback)
        {
        }

        protected void LoginCallback(bool success, string message)
        {
            _isLogin = success;
            if (LoginCompleted != null)
            {
                LoginCompleted(success, message);
            }
        }

        protected void UserInputImageCode(InputImageCodeArgs args)
        {
            if (InputImageCode != null)
            {
                InputImageCode(args);
            }
        }

        /// <summary>
        /// 当前房源处理完成
        /// </summary>
        protected void ItemPostStop(HousePostStatus status)
        {
            // ItemCompleted is raised before DoNext replaces CurrentHouseData, so handlers see the
            // listing that just ended. Because DoNext is called from here, a subclass that
            // finishes listings synchronously runs the whole queue as nested calls.
            if (ItemCompleted != null)
            {
                ItemCompleted(CurrentHouseData, status);
            }
            DoNext();
        }

        /// <summary>
        /// 当前房源失败
        /// </summary>
        protected void PostNext(string message)
        {
            ItemPostStop(HousePostStatus.Create(false, message, null));
        }

        /// <summary>
        /// 处理下一条房源，没有时报告结束
        /// </summary>
        protected void DoNext()
        {
            // An empty queue raises Finished, and every further call on an empty queue raises it
            // again.
            if (items.Count == 0)
            {
                if (Finished != null)
                {
                    Finished();
                }
                return;
            }
            CurrentHouseData = items.Dequeue();
            // CurDataRefId is copied when the listing is dequeued; later changes to the listing's
            // DataRefId do not update it.
            CurDataRefId = CurrentHouseData.DataRefId;
            // Post and any value other than Delete or Refresh lead to PostHouseData.
            switch (action)
            {
                case HousePostAction.Delete:
                    DeleteHouseData();
                    break;
                case HousePostAction.Refresh:
                    RefreshHouseData();
                    break;
                default:
                    PostHouseData();
                    break;
            }
        }

        protected bool CheckLogin(string url, string text)
        {
            return CheckLogin(new string[] { url }, new string[] { text });
        }

        /// <summary>
        /// 每个页面都含有对应的文本
        /// </summary>
        protected bool CheckLogin(string[] urls, string[] texts)
        {
            // urls[i] is paired with texts[i], so texts needs at least as many entries. Pages are
            // downloaded in order and the check stops at the first page lacking its text. Empty
            // arrays count as logged in.
            for (int i = 0; i < urls.Length; i++)
            {
                if (!PostHelper.DownloadString(urls[i]).Contains(texts[i]))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 是否手机号码
        /// </summary>
        protected bool CheckMobileNo(string mobileNo)
        {
            // Requires exactly 11 digits starting with 1 and nothing around them, so spaces or a
            // country prefix fail.
            return Regex.IsMatch(mobileNo ?? string.Empty, @"^1\d{10}$");
        }

        /// <summary>
        /// 上传图片：fields 加上图片文件，返回网站的回复
        /// </summary>
        protected string UploadImage(HouseImage img, Dictionary<string, string> fields, Dictionary<string, string> headers, string url, string referer, string fileField, string contentType)
        {
            // Only the file name, not the directory, is sent, and the whole file is read into
            // memory first.
            return PostHelper.PostMultipart(url, referer, fields, headers, fileField, Path.GetFileName(img.LocalImage), File.ReadAllBytes(img.LocalImage), contentType);
        }

        /// <summary>
        /// 相对于页面地址的网址，url 为空时为页面地址
        /// </summary>
        public static string GetContextUrl(string pageUrl, string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return pageUrl;
            }
            // A relative url resolves against the page's directory: 'list.aspx' from
            // '/a/post.aspx' gives '/a/list.aspx' on the same host, while an absolute url replaces
            // the page address.
            return new Uri(new Uri(pageUrl), url).ToString();
        }
    }
}
