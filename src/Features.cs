/*
 * A fixed list of case-insensitive regular expressions recognising web-shell code in PHP, ASP/ASPX
 * and JSP pages, each paired with a danger level and a hint. Match tries the entries in list order
 * and returns the first hit, so when content fits several, the earliest entry's level and hint are
 * the ones reported.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace ServerWatcher
{
    /// <summary>
    /// 木马特征码：匹配规则、危险等级和说明
    /// </summary>
    public class Features
    {
        public Regex Pattern;
        public string Dangerous;
        public string Tip;

        public Features(string pattern, string dangerous, string tip)
        {
            // IgnoreCase is what lets "Request" in ASPX source match the lower-case "request" in
            // the patterns.
            Pattern = new Regex(pattern, RegexOptions.IgnoreCase);
            Dangerous = dangerous;
            Tip = tip;
        }

        /// <summary>
        /// 常见网页木马（php、asp、aspx、jsp）的特征
        /// </summary>
        public static readonly List<Features> List = new List<Features>
        {
            new Features(@"(eval|assert)\s*\(\s*(stripslashes\s*\(\s*)?\$_(POST|GET|REQUEST|COOKIE)", "高", "PHP一句话木马：执行提交的代码"),
            new Features(@"(system|exec|shell_exec|passthru|popen|proc_open)\s*\(\s*\$_(POST|GET|REQUEST|COOKIE)", "高", "PHP木马：执行提交的系统命令"),
            new Features(@"eval\s*\(\s*(base64_decode|gzinflate|gzuncompress|str_rot13)\s*\(", "中", "PHP木马：执行加密混淆的代码"),
            new Features(@"(execute|eval|executeglobal)\s*\(?\s*request", "高", "ASP/ASPX一句话木马：执行提交的代码"),
            new Features(@"createobject\s*\(\s*""(wscript\.shell|shell\.application)""", "中", "ASP木马：调用系统命令组件"),
            new Features(@"runtime\.getruntime\s*\(\s*\)\s*\.exec\s*\(\s*request\.getparameter", "高", "JSP木马：执行提交的系统命令")
        };

        /// <summary>
        /// 返回内容匹配到的第一个特征，没有匹配时返回 null
        /// </summary>
        public static Features Match(string content)
        {
            // Example: "<?php @eval($_POST['cmd']); ?>" matches the first entry and returns level
            // 高.
            foreach (Features feature in List)
            {
                if (feature.Pattern.IsMatch(content))
                {
                    return feature;
                }
            }
            return null;
        }

        public static bool IsMatch(string content)
        {
            return Match(content) != null;
        }
    }
}
