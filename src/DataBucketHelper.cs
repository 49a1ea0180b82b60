/*
 * Turns integer values into fixed range labels, as used for the session figures that
 * SessionSummary reports. Each method tests thresholds from the highest down and returns the first
 * label whose lower bound the value reaches, so lower bounds are inclusive. Values below the
 * lowest bound, including zero and negatives, fall to the last label.
 */
using GameData;

public static class DataBucketHelper
{
    /// <summary>
    /// Crystals go to their own finer scale; every other currency uses the same bands as BucketXP.
    /// For example, 250000 gold gives "250k to 500k" and 249999 gives "100k to 250k".
    /// </summary>
    public static string BucketCurrency(ResourceCurrency currency, int value)
    {
        if (currency == ResourceCurrency.CRYSTAL)
        {
            return BucketCrystals(value);
        }

        if (value >= 20000000)
        {
            return "20m+";
        }

        if (value >= 10000000)
        {
            return "10m to 20m";
        }

        if (value >= 5000000)
        {
            return "5m to 10m";
        }

        if (value >= 1000000)
        {
            return "1m to 5m";
        }

        if (value >= 500000)
        {
            return "500k to 1m";
        }

        if (value >= 250000)
        {
            return "250k to 500k";
        }

        if (value >= 100000)
        {
            return "100k to 250k";
        }

        if (value >= 25000)
        {
            return "25k to 100k";
        }

        if (value >= 10000)
        {
            return "10k to 25k";
        }

        if (value >= 5000)
        {
            return "5k to 10k";
        }

        if (value >= 1000)
        {
            return "1k to 5k";
        }

        if (value >= 500)
        {
            return "500 to 1k";
        }

        if (value >= 100)
        {
            return "100 to 500";
        }

        if (value >= 50)
        {
            return "50 to 100";
        }

        return "< 50";
    }

    /// <summary>
    /// Same bands as the non-crystal currency path. A negative XP change falls to "&lt; 50".
    /// </summary>
    public static string BucketXP(int value)
    {
        if (value >= 20000000)
        {
            return "20m+";
        }

        if (value >= 10000000)
        {
            return "10m to 20m";
        }

        if (value >= 5000000)
        {
            return "5m to 10m";
        }

        if (value >= 1000000)
        {
            return "1m to 5m";
        }

        if (value >= 500000)
        {
            return "500k to 1m";
        }

        if (value >= 250000)
        {
            return "250k to 500k";
        }

        if (value >= 100000)
        {
            return "100k to 250k";
        }

        if (value >= 25000)
        {
            return "25k to 100k";
        }

        if (value >= 10000)
        {
            return "10k to 25k";
        }

        if (value >= 5000)
        {
            return "5k to 10k";
        }

        if (value >= 1000)
        {
            return "1k to 5k";
        }

        if (value >= 500)
        {
            return "500 to 1k";
        }

        if (value >= 100)
        {
            return "100 to 500";
        }

        if (value >= 50)
        {
            return "50 to 100";
        }

        return "< 50";
    }

    /// <summary>
    /// Counts under 25 come back as their own number, so 7 gives "7" and a negative count gives its
    /// negative text. Only 25 and above are grouped.
    /// </summary>
    public static string BucketFriendCount(int val)
    {
        if (val >= 100)
        {
            return "100+";
        }

        if (val >= 50)
        {
            return "50 to 99";
        }

        if (val >= 25)
        {
            return "25 to 49";
        }

        return val.ToString();
    }

    /// <summary>
    /// Labels are zero-padded to two digits. For example, 8 seconds gives "07 to 09", and zero or
    /// negative gives "&lt; 01".
    /// </summary>
    public static string BucketTime(int seconds)
    {
        if (seconds >= 60)
        {
            return "60+";
        }

        if (seconds >= 30)
        {
            return "30 to 59";
        }

        if (seconds >= 10)
        {
            return "10 to 29";
        }

        if (seconds >= 7)
        {
            return "07 to 09";
        }

        if (seconds >= 4)
        {
            return "04 to 06";
        }

        if (seconds >= 1)
        {
            return "01 to 03";
        }

        return "< 01";
    }

    /// <summary>
    /// Returns strings, although the return type is object. Anything 100 or above, including values
    /// past 100, gives "100%", and anything under 10, negatives included, gives "00 to 09". For
    /// example, 85 gives "80 to 89".
    /// </summary>
    public static object BucketDamagePct(int val)
    {
        if (val >= 100)
        {
            return "100%";
        }

        if (val >= 90)
        {
            return "90 to 99";
        }

        if (val >= 80)
        {
            return "80 to 89";
        }

        if (val >= 70)
        {
            return "70 to 79";
        }

        if (val >= 60)
        {
            return "60 to 69";
        }

        if (val >= 50)
        {
            return "50 to 59";
        }

        if (val >= 40)
        {
            return "40 to 49";
        }

        if (val >= 30)
        {
            return "30 to 39";
        }

        if (val >= 20)
        {
            return "20 to 29";
        }

        if (val >= 10)
        {
            return "10 to 19";
        }

        return "00 to 09";
    }

    /// <summary>
    /// Uses smaller steps than other currencies below 500, down to 5. A label's upper number is the
    /// next band's lower bound, so 400 to 499 gives "400 to 500" and 4 gives "&lt; 5".
    /// </summary>
    public static string BucketCrystals(int value)
    {
        if (value >= 1000000)
        {
            return "1m+";
        }

        if (value >= 500000)
        {
            return "500k to 1m";
        }

        if (value >= 100000)
        {
            return "100k to 500k";
        }

        if (value >= 25000)
        {
            return "25k to 100k";
        }

        if (value >= 10000)
        {
            return "10k to 25k";
        }

        if (value >= 5000)
        {
            return "5k to 10k";
        }

        if (value >= 1000)
        {
            return "1k to 5k";
        }

        if (value >= 500)
        {
            return "500 to 1k";
        }

        if (value >= 400)
        {
            return "400 to 500";
        }

        if (value >= 300)
        {
            return "300 to 400";
        }

        if (value >= 200)
        {
            return "200 to 300";
        }

        if (value >= 100)
        {
            return "100 to 200";
        }

        if (value >= 50)
        {
            return "50 to 100";
        }

        if (value >= 25)
        {
            return "25 to 50";
        }

        if (value >= 10)
        {
            return "10 to 25";
        }

        if (value >= 5)
        {
            return "5 to 10";
        }

        return "< 5";
    }
}
