// Stand-in for the company's server (its /api.asmx web service), which can't be had here.
// It answers each method the app calls in the .asmx XML form, from a seed file of companies
// and their accounts (Role: 0 a customer, 1 管理人员, 2 配送人员, 3 仓库人员; Pass: the lower-case
// MD5 the app sends). Every company's subscription is unpaid; only Store.MarkPaid, called by a
// test in-process, changes that. Settings: --urls (a loopback address), --AppVersion (default
// V1.0), --Seed (default seed.json beside the program).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

public class Account
{
    public string Name { get; set; }
    public string Tel { get; set; }
    public string Pass { get; set; }
    public int Role { get; set; }
}

public class Company
{
    public string Name { get; set; }
    public string Tel { get; set; }
    public List<Account> Accounts { get; set; } = new List<Account>();
}

public class Store
{
    readonly List<Company> companies;
    readonly HashSet<string> paid = new HashSet<string>();

    public Store(string seedFile)
    {
        companies = JsonSerializer.Deserialize<List<Company>>(File.ReadAllText(seedFile));
    }

    // The SMS sent, as printed.
    public List<string> Sms { get; } = new List<string>();

    // The last position each user reported, by "CoName/UserName".
    public Dictionary<string, string> Positions { get; } = new Dictionary<string, string>();

    public void MarkPaid(string coName)
    {
        lock (this) paid.Add(coName);
    }

    Company Find(string coName) => companies.FirstOrDefault(c => c.Name == coName);

    public string HyLogin(string coName, string userName, string userPass)
    {
        lock (this)
        {
            Company company = Find(coName);
            if (company == null)
                return "单位名称不存在";
            Account customer = company.Accounts.FirstOrDefault(a => a.Role == 0 && (a.Name == userName || a.Tel == userName));
            if (customer == null)
                return "用户名或手机号错误";
            return customer.Pass == userPass ? "登录成功" : "密码错误";
        }
    }

    public string Login(string coName, string userName, string userPass, string jiaoSe)
    {
        lock (this)
        {
            Company company = Find(coName);
            if (company == null)
                return "单位名称不存在";
            Account user = company.Accounts.FirstOrDefault(a => a.Role > 0 && a.Name == userName);
            if (user == null)
                return "用户名错误";
            if (user.Pass != userPass)
                return "密码错误";
            if (user.Role.ToString(CultureInfo.InvariantCulture) != jiaoSe)
                return "角色权限不正确";
            return paid.Contains(coName) ? "登录成功" : "已到期";
        }
    }

    string Taken(string coName, string tel)
    {
        if (Find(coName) != null)
            return "该单位名已被注册";
        if (companies.Any(c => c.Tel == tel))
            return "此手机号已注册过";
        return null;
    }

    public string SendMsg(string coName, string tel, string code)
    {
        lock (this)
        {
            string refusal = Taken(coName, tel);
            if (refusal != null)
                return refusal;
            string sms = $"sms to {tel}: 【{coName}】注册验证码 {code}";
            Sms.Add(sms);
            Console.WriteLine(sms);
            return "发送成功";
        }
    }

    public string UserReg(string coName, string man, string tel, string address)
    {
        lock (this)
        {
            string refusal = Taken(coName, tel);
            if (refusal != null)
                return refusal;
            Company company = new Company { Name = coName, Tel = tel };
            company.Accounts.Add(new Account { Name = "管理员", Tel = tel, Pass = "e10adc3949ba59abbe56e057f20f883e", Role = 1 });
            companies.Add(company);
            return "注册成功";
        }
    }

    public string SetUserGpsXY(string coName, string userName, string lng, string lat)
    {
        lock (this) Positions[coName + "/" + userName] = lng + "," + lat;
        return "成功";
    }

    const double A = 6378245.0;
    const double EE = 0.00669342162296594323;

    // WGS-84 to GCJ-02, the offset that maps in China use; points outside China keep their place.
    public static string GpsToXY(double lng, double lat)
    {
        if (lng > 72.004 && lng < 137.8347 && lat > 0.8293 && lat < 55.8271)
        {
            double x = lng - 105.0, y = lat - 35.0;
            double wave = (20.0 * Math.Sin(6.0 * x * Math.PI) + 20.0 * Math.Sin(2.0 * x * Math.PI)) * 2.0 / 3.0;
            double dLat = -100.0 + 2.0 * x + 3.0 * y + 0.2 * y * y + 0.1 * x * y + 0.2 * Math.Sqrt(Math.Abs(x)) + wave
                + (20.0 * Math.Sin(y * Math.PI) + 40.0 * Math.Sin(y / 3.0 * Math.PI)) * 2.0 / 3.0
                + (160.0 * Math.Sin(y / 12.0 * Math.PI) + 320 * Math.Sin(y * Math.PI / 30.0)) * 2.0 / 3.0;
            double dLng = 300.0 + x + 2.0 * y + 0.1 * x * x + 0.1 * x * y + 0.1 * Math.Sqrt(Math.Abs(x)) + wave
                + (20.0 * Math.Sin(x * Math.PI) + 40.0 * Math.Sin(x / 3.0 * Math.PI)) * 2.0 / 3.0
                + (150.0 * Math.Sin(x / 12.0 * Math.PI) + 300.0 * Math.Sin(x / 30.0 * Math.PI)) * 2.0 / 3.0;
            double radLat = lat / 180.0 * Math.PI;
            double magic = 1 - EE * Math.Sin(radLat) * Math.Sin(radLat);
            double sqrtMagic = Math.Sqrt(magic);
            lat += dLat * 180.0 / (A * (1 - EE) / (magic * sqrtMagic) * Math.PI);
            lng += dLng * 180.0 / (A / sqrtMagic * Math.Cos(radLat) * Math.PI);
        }
        return lng.ToString("F6", CultureInfo.InvariantCulture) + "," + lat.ToString("F6", CultureInfo.InvariantCulture);
    }
}

public static class Server
{
    public static WebApplication Create(string[] args)
    {
        WebApplicationBuilder builder = WebApplication.CreateBuilder(args);
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        Store store = new Store(builder.Configuration["Seed"] ?? Path.Combine(AppContext.BaseDirectory, "seed.json"));
        builder.Services.AddSingleton(store);
        string appVersion = builder.Configuration["AppVersion"] ?? "V1.0";

        WebApplication app = builder.Build();
        app.MapGet("/api.asmx/{method}", (string method, HttpRequest request) =>
        {
            string Q(string name) => request.Query[name].ToString();
            string answer;
            switch (method)
            {
                case "AppVersion": answer = appVersion; break;
                case "GetHyLogin": answer = store.HyLogin(Q("CoName"), Q("UserName"), Q("UserPass")); break;
                case "GetLogin": answer = store.Login(Q("CoName"), Q("UserName"), Q("UserPass"), Q("JiaoSe")); break;
                case "SendMsg": answer = store.SendMsg(Q("CoName"), Q("Tel"), Q("Code")); break;
                case "UserReg": answer = store.UserReg(Q("CoName"), Q("Man"), Q("Tel"), Q("Address")); break;
                case "GetGpsToXY":
                    answer = Store.GpsToXY(double.Parse(Q("Lng"), CultureInfo.InvariantCulture), double.Parse(Q("Lat"), CultureInfo.InvariantCulture));
                    break;
                case "SetUserGpsXY": answer = store.SetUserGpsXY(Q("CoName"), Q("UserName"), Q("Lng"), Q("Lat")); break;
                default: return Results.NotFound();
            }
            return Results.Text("<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<string xmlns=\"http://tempuri.org/\">"
                + SecurityElement.Escape(answer) + "</string>", "text/xml; charset=utf-8");
        });
        return app;
    }

    public static void Main(string[] args) => Create(args).Run();
}
