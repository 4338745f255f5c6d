/*
 * Helpers that test strings against regular expressions, with a preset pattern for URLs.
 */
using UnityEngine;

using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Security.Cryptography.X509Certificates;
using System;

public class Utility
{
    /// <summary>
    /// 判断URL是否有效
    /// </summary>
    /// <param name="strValue"></param>
    /// <returns></returns>
    public static bool CheckIsUrlFormat(string strValue)
    {
        string strRegex = @"^(http://)?([\w-]+\.)+[\w-]+(/[\w- ./?%&=]*)?$";
        return Utility.CheckIsFormat(strRegex, strValue);
    }

    public static bool CheckIsFormat(string strRegex, string strValue)
    {
        // Null, empty or whitespace-only input returns false; a non-empty value is matched as
        // given, not trimmed.
        if (strValue != null && strValue.Trim() != string.Empty)
        {
            return new Regex(strRegex).IsMatch(strValue);
        }
        return false;
    }
}
