/*
 * Wraps Unity's JsonUtility, which cannot parse a top-level array, by wrapping the input as the
 * Items field of an object. A single object first becomes a one-element array. Dictionaries are
 * written as lists of key/value pairs. The ToJson*Dict methods build that text by joining strings,
 * with no outer brackets, and FromJson adds the brackets when it reads it back.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

[Serializable]
public class KeyPair
{
    public string key;
    public string value;
}

[Serializable]
public class ListKeyPair
{
    public KeyPair[] list;
}

public static class JsonHelper
{
    public static T[] FromJson<T>(string json)
    {
        // Empty input becomes an empty array rather than failing, and the Dict writers return ""
        // for an empty dictionary.
        if (json == "")
        {
            json = "[]";
        }
        // Any text not starting with '[' or '{' returns null, leading whitespace included, so "
        // [1]" returns null.
        if ((json[0] != '[')&&(json[0]!='{'))
        {
            return null;
        }

        if (json[0] != '[')
        {
            json = "[" + json + "]";
        }

        Wrapper<T> wrapper = JsonUtility.FromJson<Wrapper<T>>("{\"Items\":" + json + "}");
        return wrapper.Items;
    }

    public static Dictionary<string, string> FromJsonDict(string json)
    {
        KeyPair[] l = FromJson<KeyPair>(json);
        var dict = new Dictionary<string, string>();

        if (l!=null)
        {
            for (int i=0;i<l.Length;i++)
            {
                if (l[i] != null)
                {
                    if (l[i].value != null)
                    {
                        // Pairs with a null value are skipped. Add throws on a null or repeated
                        // key.
                        dict.Add(l[i].key, l[i].value);  
                    }                    
                }
            }

            // Logs whenever no pair is kept, including for an empty array.
            if (dict.Count == 0)
            {
                Debug.Log("Keypairs are NULL " + l.Length + " " + json);
            }
        }
        return dict;       
    }

    public static List<Dictionary<string, string>> FromJsonListDict(string json)
    {
        ListKeyPair[] l = FromJson<ListKeyPair>(json);
        var list = new List<Dictionary<string, string>>();

        if (l != null)
        {
            for (int i = 0; i < l.Length; i++)
            {
                var dict = new Dictionary<string, string>();
                for (int j = 0; j < l[i].list.Length; j++)
                {
                    dict.Add(l[i].list[j].key, l[i].list[j].value);
                }
                list.Add(dict);
            }
        }
        return list;
    }

    public static string ToJson<T>(T[] array)
    {
        Wrapper<T> wrapper = new Wrapper<T>();
        wrapper.Items = array;
        return JsonUtility.ToJson(wrapper);
    }

    public static string ToJsonDict(Dictionary<string, string> array)
    {
        string s = "";        

        foreach (KeyValuePair<string, string> p in array)
        {
            // Keys and values are copied as they are: {a:1, b:2} gives {"key": "a", "value":
            // "1"},{"key": "b", "value": "2"}, which FromJsonDict wraps back into an array.
            s += "{\"key\": \""+ p.Key+"\", \"value\": \""+p.Value+ "\"},";
        }

        s = s.TrimEnd(',');

        return s;
    }

    public static string ToJsonListDict(List<Dictionary<string, string>> array)
    {
        string s = "";
        for (int i=0;i< array.Count;i++)
        {
            s += "{\"list\": [";
            foreach (KeyValuePair<string, string> p in array[i])
            {
                s += "{\"key\": \"" + p.Key + "\", \"value\": \"" + p.Value + "\"},";
            }

            // Trims the last pair's comma inside each list, and the outer trim removes the comma
            // after the last list.
            s = s.TrimEnd(',');
            s += "]},";
        }
        s = s.TrimEnd(',');

        return s;
    }

    [Serializable]
    private class Wrapper<T>
    {
        public T[] Items;
    }
}
