// Stand-in for the game's servers (not the real service): accounts, login codes and sessions, kept in memory.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;

public class Account
{
    public uint Id;
    public string Name;
    public string Email = "";
    public bool Guest;
    /// <summary>Token sent back by the client as the second word of PLAYERID on the websockets.</summary>
    public string Verify;
    public string LoginCode = "";
    public string PubKey = "";
    public string EncPubKey = "";
    /// <summary>lastNotificationHash as saved by SAVELASTTX {lastTx}.</summary>
    public string LastTx = "";
    public uint FirstBlock;
}

/// <summary>All accounts and sessions; every member locks this object.</summary>
public class Accounts
{
    readonly List<Account> all = new List<Account>();
    readonly Dictionary<string, uint> sessions = new Dictionary<string, uint>();
    uint lastId;

    public Account NewGuest()
    {
        lock (this)
        {
            Account a = Add();
            a.Guest = true;
            a.Name = "Guest" + a.Id;
            return a;
        }
    }

    /// <summary>Finds or makes the account of this e-mail and gives it a new 6-digit login code.</summary>
    public string NewLoginCode(string email)
    {
        lock (this)
        {
            Account a = ByEmail(email);
            if (a == null)
            {
                a = Add();
                a.Email = email;
                a.Name = NameFromEmail(email, a.Id);
            }
            a.LoginCode = RandomNumberGenerator.GetInt32(0, 1000000).ToString("D6");
            return a.LoginCode;
        }
    }

    /// <summary>The account when the code is its current login code (which is then used up), else null.</summary>
    public Account CheckLoginCode(string email, string code)
    {
        lock (this)
        {
            Account a = ByEmail(email);
            if (a == null || a.LoginCode == "" || a.LoginCode != code) { return null; }
            a.LoginCode = "";
            return a;
        }
    }

    public Account ByEmail(string email)
    {
        lock (this) { return email == "" ? null : all.Find(x => x.Email == email); }
    }

    public string NewSession(Account a)
    {
        lock (this)
        {
            string sid = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
            sessions[sid] = a.Id;
            return sid;
        }
    }

    public void EndSession(string sid)
    {
        lock (this) { sessions.Remove(sid); }
    }

    public Account BySession(string sid)
    {
        lock (this) { return sessions.TryGetValue(sid, out uint id) ? ById(id) : null; }
    }

    public Account ById(uint id)
    {
        lock (this) { return all.Find(x => x.Id == id); }
    }

    public Account ByGuestName(string name)
    {
        lock (this) { return all.Find(x => x.Guest && x.Name == name); }
    }

    public Account ByName(string name)
    {
        lock (this) { return all.Find(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase)); }
    }

    /// <summary>Forgets the account and ends its sessions.</summary>
    public void Delete(Account a)
    {
        lock (this)
        {
            all.Remove(a);
            foreach (var s in new List<KeyValuePair<string, uint>>(sessions)) { if (s.Value == a.Id) { sessions.Remove(s.Key); } }
        }
    }

    public Account ByPubKey(string pubKey)
    {
        if (string.IsNullOrEmpty(pubKey)) { return null; }
        lock (this) { return all.Find(x => x.PubKey == pubKey); }
    }

    /// <summary>"Success &lt;id&gt; &lt;name&gt; &lt;verify&gt; [&lt;encLastPubKey&gt;]" as AccountScript.DoLogin reads it.</summary>
    public string SuccessLine(Account a)
    {
        lock (this)
        {
            string line = "Success " + a.Id + " " + a.Name + " " + a.Verify;
            if (a.EncPubKey != "") { line += " " + a.EncPubKey; }
            return line;
        }
    }

    Account Add()
    {
        var a = new Account();
        a.Id = ++lastId;
        a.Verify = Convert.ToHexString(RandomNumberGenerator.GetBytes(8)).ToLowerInvariant();
        all.Add(a);
        return a;
    }

    /// <summary>The part before '@' with letters and digits only (the name travels in space-separated replies).</summary>
    static string NameFromEmail(string email, uint id)
    {
        string name = "";
        foreach (char c in email.Split('@')[0])
        {
            if (char.IsAsciiLetterOrDigit(c)) { name += c; }
        }
        if (name == "" || name.StartsWith("guest", StringComparison.OrdinalIgnoreCase)) { name = "Player" + id; }
        return name;
    }
}
