/*
 * Extension methods hide parts of a string: a general head-and-tail version, plus fixed rules for
 * an 11-character phone number, an ID card number and a personal name. Each method returns a null
 * or empty input unchanged, and the phone and ID card versions also return inputs of the wrong
 * length unchanged.
 */
using System;
using System.Text;

public static class StringMasking
{
    /// <summary>
    /// 字符串脱敏隐私化扩展方法（通用版）
    /// </summary>
    /// <param name="originalString">原始字符串</param>
    /// <param name="startKeepLength">保留头部字符数（默认3）</param>
    /// <param name="endKeepLength">保留尾部字符数（默认2）</param>
    /// <param name="maskChar">隐藏的字符类型（默认*）</param>
    /// <returns>脱敏后的字符串</returns>
    public static string Mask(this string originalString,
                              int startKeepLength = 3,
                              int endKeepLength = 2,
                              char maskChar = '*')
    {
        // 空值直接返回
        if (string.IsNullOrEmpty(originalString))
        {
            // A null input comes back as null, and an empty input comes back empty.
            return originalString;
        }

        int strLength = originalString.Length;

        // 原字符串长度 <= 保留长度，保留头尾会露出全部字符，整体遮罩
        if (strLength <= startKeepLength + endKeepLength)
        {
            // With the defaults, "abcde" (5 <= 3 + 2) becomes "*****", so a short string never
            // shows its head and tail.
            return new string(maskChar, strLength);
        }

        // 截取保留的头部和尾部
        string startStr = originalString.Substring(0, startKeepLength);
        // With the defaults, "abcdefgh" gives "abc" and "gh", and the 3 middle characters are
        // masked, giving "abc***gh". A negative keep length makes Substring throw
        // ArgumentOutOfRangeException.
        string endStr = originalString.Substring(strLength - endKeepLength, endKeepLength);

        // 计算需要遮罩的字符数
        int maskLength = strLength - startKeepLength - endKeepLength;
        string maskStr = new string(maskChar, maskLength);

        // 拼接结果
        var result = new StringBuilder();
        result.Append(startStr).Append(maskStr).Append(endStr);
        return result.ToString();
    }

    /// <summary>
    /// 常用：11位手机号脱敏
    /// </summary>
    public static string MaskPhone(this string phone)
    {
        if (string.IsNullOrEmpty(phone) || phone.Length != 11)
        {
            return phone;
        }

        // Keeps characters 0-2 and 7-10 and masks 3-6, so "abcdefghijk" becomes "abc****hijk".
        return phone.Substring(0, 3) + "****" + phone.Substring(7);
    }

    /// <summary>
    /// 常用：身份证脱敏
    /// </summary>
    public static string MaskIdCard(this string idCard)
    {
        // Inputs shorter than 15 characters are returned as is. A 15-character input keeps 6 + 4
        // and masks 5, and an 18-character input keeps 6 + 4 and masks 8.
        if (string.IsNullOrEmpty(idCard) || idCard.Length < 15)
        {
            return idCard;
        }

        int totalLength = idCard.Length;
        return idCard.Substring(0, 6) + new string('*', totalLength - 6 - 4) + idCard.Substring(totalLength - 4);
    }

    /// <summary>
    /// 常用：中文姓名脱敏（张三 → 张*，张三丰 → 张*丰）
    /// </summary>
    public static string MaskName(this string name)
    {
        if (string.IsNullOrEmpty(name))
        {
            return name;
        }

        // One character becomes "*" and two keep the first character. Three or more keep the first
        // and last characters and mask the rest, so "abcd" becomes "a**d".
        return name.Length switch
        {
            1 => "*",
            2 => name[0] + "*",
            _ => name[0] + new string('*', name.Length - 2) + name[^1],
        };
    }
}
