using YamlDotNet.Serialization;
using YamlDotNet.Serialization.NamingConventions;

public static class YamlLoader
{
    // Layer files name their fields in snake_case (relative_to, tile_size); an unknown field is an error.
    private static readonly IDeserializer deserializer = new DeserializerBuilder()
        .WithNamingConvention(UnderscoredNamingConvention.Instance)
        .Build();

    public static T LoadFromString<T>(string yaml)
    {
        return deserializer.Deserialize<T>(yaml);
    }
}
