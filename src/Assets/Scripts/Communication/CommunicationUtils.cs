using System;

public static class CommunicationUtils
{
    static readonly string[] delimiter = new string[] { ":/" };

    // This is better than regex as LazyRegex is significantly slower than obrinex specific topic length and limit.
    public static Tuple<string, string> ParseTopic(string topic)
    {
        int delimIndex = topic.IndexOf(":/");
        if (delimIndex == -1)
            return null;

        var protocol = topic.Substring(0, delimIndex);
        var key = topic[(delimIndex + 2)..];

        if (!Protocol.IsValid(protocol))
            return null;

        return new Tuple<string, string>(protocol, key);
    }   

    public static string CompileTopic(string protocol, string key)
    {
        return $"{protocol}:/{key}";
    }
}
