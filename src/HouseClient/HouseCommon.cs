/*
 * Defines the shared models that posting code fills in: the rent mode, a site account and the
 * agent's contact details. It also has a helper that loads an image without keeping its file
 * locked.
 */
using System.Drawing;
using System.IO;

namespace HouseCommon.Model
{
    /// <summary>
    /// 出租方式
    /// </summary>
    public enum RentType
    {
        /// <summary>
        /// 整租
        /// </summary>
        Rent,
        /// <summary>
        /// 合租
        /// </summary>
        Share
    }

    /// <summary>
    /// 网站账号
    /// </summary>
    public class SiteUser
    {
        public string UserName { get; set; }

        public string Password { get; set; }
    }

    /// <summary>
    /// 经纪人信息
    /// </summary>
    public class UserInfo
    {
        public string DisplayName { get; set; }

        public string Mobile { get; set; }

        public string Telephone { get; set; }

        public string OICQ { get; set; }
    }
}

namespace HouseCommon.Utils
{
    public static class ImageDeal
    {
        /// <summary>
        /// 读取图片文件，不占用文件
        /// </summary>
        public static Image GetImageFromFile(string path)
        {
            // All bytes are read and the file is closed before decoding. The MemoryStream is left
            // open because Image.FromStream needs its stream for as long as the image is used.
            return Image.FromStream(new MemoryStream(File.ReadAllBytes(path)));
        }
    }
}
