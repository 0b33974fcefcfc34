/*
 * Command-line driver that loads one site's post class by name, logs in with the given user and
 * password, and then runs one action on a listing read from a JSON file. Login and item results
 * arrive through events whose handlers print them and fold them into a shared success flag. That
 * flag sets the exit code: 0 for success and 1 otherwise, while bad arguments give 2. Captcha
 * pictures are saved to a file and their answers are read from the console.
 */
using System;
using System.Collections;
using System.Configuration;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

using HouseClient;
using HouseCommon.Model;
using HousePostCommon.Model;
using Openlab.Utils;

namespace RenriTra
{
    class Program
    {
        /// <summary>
        /// Allowed SITE values; each names the type HouseClient.&lt;SITE&gt;Post in the HouseClient
        /// assembly, e.g. CnHouse loads CnHousePost.
        /// </summary>
        private static readonly string[] Sites = { "A0598", "CnHouse", "Fc596", "House364000", "Ptfdc", "Qzfc", "XmFish" };
        /// <summary>
        /// Allowed ACTION values; every one except login is parsed case-insensitively into
        /// HousePostAction.
        /// </summary>
        private static readonly string[] Actions = { "login", "post", "delete", "refresh" };

        /// <summary>
        /// RenriTra.exe SITE ACTION USER PASSWORD [LISTING.json] [DATAREFID]: logs into the site with
        /// its post class, then posts, deletes or refreshes the listing and prints each result.
        /// </summary>
        static void Main(string[] args)
        {
            // UTF-8 without a byte-order mark, so Chinese messages print correctly and no BOM
            // bytes precede the output.
            Console.OutputEncoding = new UTF8Encoding(false);
            // login needs only SITE, ACTION, USER and PASSWORD; the other actions also need the
            // listing file.
            if (args.Length < 4 || !Sites.Contains(args[0]) || !Actions.Contains(args[1]) || (args[1] != "login" && args.Length < 5))
            {
                Console.WriteLine("usage: mono RenriTra.exe SITE ACTION USER PASSWORD [LISTING.json] [DATAREFID]");
                Console.WriteLine("  SITE: " + string.Join(", ", Sites) + "; ACTION: " + string.Join(", ", Actions));
                Environment.ExitCode = 2;
                return;
            }

            // Contact details come from app settings, and a missing key leaves its field null.
            HouseGlobal.CurrentUser = new UserInfo
            {
                DisplayName = ConfigurationManager.AppSettings["DisplayName"],
                Mobile = ConfigurationManager.AppSettings["Mobile"],
                Telephone = ConfigurationManager.AppSettings["Telephone"],
                OICQ = ConfigurationManager.AppSettings["OICQ"]
            };
            HousePostBase site = (HousePostBase)Activator.CreateInstance(Type.GetType("HouseClient." + args[0] + "Post, HouseClient"));
            bool success = false;
            // Handlers are attached before Login so that events raised during it are caught.
            site.InputImageCode += e => AskImageCode(site, e);
            site.LoginCompleted += (ok, message) =>
            {
                success = ok;
                Console.WriteLine(ok ? "login: ok" : "login: failed " + message);
            };
            site.Login(new SiteUser { UserName = args[2], Password = args[3] });
            // CheckLogin is printed for every action, whatever the login callback reported.
            Console.WriteLine("CheckLogin: " + site.CheckLogin());

            // success is true only if LoginCompleted reported ok; if the event never fired, it
            // stays false.
            if (success && args[1] != "login")
            {
                // The file must hold a JSON object whose keys name HouseData properties.
                HouseData data = (HouseData)Fill(new HouseData(), (Hashtable)JSON.JsonDecode(File.ReadAllText(args[4])));
                if (args.Length > 5)
                {
                    data.DataRefId = args[5];
                }
                site.ItemCompleted += (item, status) =>
                {
                    // The &= keeps any item's failure, so the exit code reflects the worst
                    // outcome.
                    success &= status.Success;
                    Console.WriteLine((status.Success ? "ok " : "failed ") + status.Message + (status.Success ? " " + status.DataRefId : string.Empty));
                };
                site.Start((HousePostAction)Enum.Parse(typeof(HousePostAction), args[1], true), new[] { data });
            }
            Environment.ExitCode = success ? 0 : 1;
        }

        /// <summary>
        /// Saves the picture as captcha.png and reads the answer: an empty one fetches a new picture,
        /// a refused one is asked again with a new picture.
        /// </summary>
        private static void AskImageCode(HousePostBase site, InputImageCodeArgs e)
        {
            System.Drawing.Image image = e.Image;
            // Loops until an answer is accepted or input ends; end of input returns without
            // answering.
            while (true)
            {
                if (image != null)
                {
                    image.Save("captcha.png", ImageFormat.Png);
                }
                Console.WriteLine(e.Message + " (captcha.png):");
                string code = Console.ReadLine();
                if (code == null)
                {
                    return;
                }
                code = code.Trim();
                if (code.Length == 0)
                {
                    image = site.ReGetImageCode();
                    continue;
                }
                // An answer shorter than CodeMinLength is asked again with the same picture and is
                // not sent.
                if (code.Length < site.CodeMinLength)
                {
                    continue;
                }
                bool accepted = true;
                // accepted starts true, so if the callback is never invoked the answer counts as
                // taken.
                site.InputImageCodeCallback(code, (ok, message) =>
                {
                    accepted = ok;
                    if (!ok)
                    {
                        Console.WriteLine(message);
                    }
                });
                if (accepted)
                {
                    return;
                }
                image = site.ReGetImageCode();
            }
        }

        /// <summary>
        /// Sets the properties named by the keys; objects fill the property's own parts, lists their items.
        /// </summary>
        private static object Fill(object target, Hashtable values)
        {
            foreach (DictionaryEntry entry in values)
            {
                // Property names must match the keys exactly; an unknown key aborts the whole
                // load.
                PropertyInfo property = target.GetType().GetProperty((string)entry.Key);
                if (property == null)
                {
                    throw new InvalidDataException("unknown field " + entry.Key);
                }
                // The current value is passed along so a nested object fills the existing instance
                // when there is one.
                property.SetValue(target, Convert(entry.Value, property.PropertyType, property.GetValue(target)));
            }
            return target;
        }

        private static object Convert(object value, Type type, object current)
        {
            if (value is Hashtable)
            {
                return Fill(current ?? Activator.CreateInstance(type), (Hashtable)value);
            }
            if (value is ArrayList)
            {
                // A new instance of the property type is filled with items converted to its first
                // generic argument, so the property must be a generic list type.
                IList list = (IList)Activator.CreateInstance(type);
                foreach (object item in (ArrayList)value)
                {
                    list.Add(Convert(item, type.GetGenericArguments()[0], null));
                }
                return list;
            }
            // Enums are parsed from their name or number text, and other scalars use ChangeType
            // with the invariant culture, so "12.5" becomes 12.5 whatever the locale.
            return type.IsEnum ? Enum.Parse(type, value.ToString()) : System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }
}
