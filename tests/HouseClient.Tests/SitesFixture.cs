/*
 * Shared by every class in the Sites collection. It starts one local server on a free loopback
 * port and points the default web proxy at it, so site classes reach it. It also sets the current
 * user whose contact details posts fill in, and writes two JPEG photos to the temp folder. Sale
 * and Rent build a fresh listing on each call, and Rent starts from Sale.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Net.Sockets;

using HouseClient;
using HouseCommon.Model;
using HousePostCommon.Model;
using Sites;
using Xunit;

/// <summary>
/// Starts the stand-in websites on a free port and sends every request through them.
/// </summary>
public class SitesFixture : IDisposable
{
    public const string Password = "secret";

    public SitesFixture()
    {
        // Port 0 makes the OS choose a free port. The listener stops right after reading it so the
        // server can bind that port.
        TcpListener free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        Port = ((IPEndPoint)free.LocalEndpoint).Port;
        free.Stop();
        Server = new SiteServer(Port, "broker", Password);
        Server.Start();
        WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + Port);
        // The mobile number is what the rental post is expected to send in info[tel].
        HouseGlobal.CurrentUser = new UserInfo { DisplayName = "张先生", Mobile = "13905951234", Telephone = "0595-22881234", OICQ = "80001234" };

        string folder = Path.Combine(Path.GetTempPath(), "house-photos");
        Directory.CreateDirectory(folder);
        for (int i = 1; i <= 2; i++)
        {
            // Widths 40 and 80 keep the two files different, and each bitmap is disposed once
            // saved.
            using (Bitmap bitmap = new Bitmap(40 * i, 30))
            {
                bitmap.Save(Path.Combine(folder, "photo" + i + ".jpg"), ImageFormat.Jpeg);
            }
            Photos.Add(new HouseImage { Title = "照片" + i, LocalImage = Path.Combine(folder, "photo" + i + ".jpg") });
        }
    }

    public SiteServer Server { get; private set; }

    public int Port { get; private set; }

    public List<HouseImage> Photos = new List<HouseImage>();

    public HouseData Sale()
    {
        // AllImages gets a new list, so changing a listing's images leaves Photos alone.
        HouseData data = new HouseData
        {
            DataType = HouseDataType.Sell,
            Title = "正祥城精装三房南北通透满五年唯一住房急售",
            Content = "<p>业主诚心出售，<b>拎包入住</b></p>",
            Price = 120,
            BuildArea = 89.5,
            UseArea = 75,
            HouseAge = 2008,
            Wymc = "台江区",
            CommName = "宝龙",
            AreaName = "正祥城",
            Address = "江滨西大道100号",
            Fitment = "精装修",
            HouseOri = "南北通透",
            IsOverFiveYear = true,
            AllImages = new List<HouseImage>(Photos)
        };
        data.HouseType.RoomCount = 3;
        data.HouseType.OfficeCount = 2;
        data.HouseType.ToiletCount = 1;
        data.HouseType.BalconyCount = 1;
        data.HouseFloor.ProFloor = 5;
        data.HouseFloor.FloorNum = 18;
        return data;
    }

    public HouseData Rent()
    {
        HouseData data = Sale();
        data.DataType = HouseDataType.Rent;
        data.Title = "东方花园两房出租";
        data.Price = 2500;
        data.AreaName = "东方花园";
        data.HouseOri = "朝南";
        data.RentData.RentType = RentType.Share;
        data.RentData.Restrict = "限女";
        data.RentData.Payment.PayNum = 3;
        data.RentData.Payment.DepositNum = 1;
        data.RentData.HouseHave.AddRange(new[] { "空调", "宽带" });
        return data;
    }

    public void Dispose()
    {
        Server.Stop();
    }
}

/// <summary>
/// Binds the collection name to one SitesFixture shared by its classes, which xUnit then runs one
/// after another.
/// </summary>
[CollectionDefinition("Sites")]
public class SitesCollection : ICollectionFixture<SitesFixture>
{
}
