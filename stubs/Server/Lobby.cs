// Stand-in for the game's servers (not the real service): the lobby's account settings, bug reports and season event.
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.AspNetCore.Http;

public partial class StandInServer
{
    /// <summary>BUGREPORT forms as received, oldest first.</summary>
    public readonly List<Dictionary<string, string>> BugReports = new List<Dictionary<string, string>>();
    /// <summary>The newsletter choice (CHANGEEMAIL nl) by account id.</summary>
    public readonly Dictionary<uint, bool> Newsletter = new Dictionary<uint, bool>();

    partial void AddLobbyCommands()
    {
        Commands["UPGRADEACCOUNT"] = UpgradeAccount;
        Commands["CHANGEEMAIL"] = ChangeEmail;
        Commands["DELETEACCOUNT"] = (f, a) =>
        {
            if (a == null || f["id"] != a.Id.ToString()) { return "FAILED"; }
            Accounts.Delete(a);
            Console.WriteLine("Deleted account " + a.Name + " (id " + a.Id + ")");
            return "SUCCESS";
        };
        Commands["BUGREPORT"] = (f, a) =>
        {
            var report = new Dictionary<string, string>();
            foreach (string key in new[] { "bug", "key", "id", "email", "log", "game" }) { report[key] = f[key].ToString(); }
            lock (BugReports) { BugReports.Add(report); }
            Console.WriteLine("BUG REPORT from id " + report["id"] + " (" + report["key"] + "): " + report["bug"] + (report["game"] != "" ? " [" + report["game"] + "]" : ""));
            return "SUCCESS";
        };
        // An event runs while data/event.txt holds "<event>:<score>"; without it there is none.
        Commands["EVENTSCORE"] = (f, a) =>
        {
            string path = Path.Combine(DataDir, "event.txt");
            string evt = File.Exists(path) ? File.ReadAllText(path).Trim() : "";
            return evt != "" ? "EVENTSCORE:" + evt : "NONE";
        };
    }

    /// <summary>UPGRADEACCOUNT {user, email}: the session's guest takes that name and e-mail and answers VERIFY.</summary>
    string UpgradeAccount(IFormCollection form, Account a)
    {
        string user = form["user"].ToString().Trim();
        string email = form["email"].ToString().Trim();
        if (a == null || !a.Guest) { return "Not a guest account"; }
        // the name travels in space-separated replies and a "Guest" name would still count as a guest
        if (user == "" || user.Contains(' ') || user.StartsWith("guest", StringComparison.OrdinalIgnoreCase)) { return "Invalid username"; }
        if (!email.Contains('@')) { return "Invalid email"; }
        lock (Accounts)
        {
            if (Accounts.ByName(user) != null) { return "Username already taken"; }
            if (Accounts.ByEmail(email) != null) { return "Email already used"; }
            a.Name = user;
            a.Email = email;
            a.Guest = false;
        }
        Console.WriteLine("VERIFY mail for " + email + ": account " + a.Id + " is now " + user);
        return "VERIFY";
    }

    /// <summary>CHANGEEMAIL {old, new, nl}: the same address only saves the newsletter choice (SUCCESS); a new one is taken and answers VERIFY.</summary>
    string ChangeEmail(IFormCollection form, Account a)
    {
        string email = form["new"].ToString().Trim();
        if (a == null || a.Guest) { return "Not a registered account"; }
        if (form["old"] != a.Email) { return "Wrong current email"; }
        if (!email.Contains('@')) { return "Invalid email"; }
        lock (Accounts)
        {
            Newsletter[a.Id] = form["nl"] == "1";
            if (email == a.Email) { return "SUCCESS"; }
            if (Accounts.ByEmail(email) != null) { return "Email already used"; }
            a.Email = email;
        }
        Console.WriteLine("VERIFY mail for " + email + ": account " + a.Id + " changed its email");
        return "VERIFY";
    }
}
