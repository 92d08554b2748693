/*
 * Exports SettingsFile values to a JSON file and imports them back, and also imports an older
 * binary format that it recognises by a header. Export writes the general, database and update
 * groups. Import reads whichever groups are present and assigns a field only when its key exists,
 * so missing keys keep their current values. Neither method calls SettingsFile.Save.
 */
using System;
using System.IO;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace DalreTec.Base;

public static class SettingsJson
{
    public const string Format = "DalreTecConfig";
    /// <summary>
    /// Compared as UTF-16 text against the first bytes of the file, two bytes per character.
    /// </summary>
    private const string LegacyHeader = "_GSCFG__";

    private static readonly JsonSerializerOptions Options = new()
    {
        WriteIndented = true
    };

    public static void Export(SettingsFile settings, string fileName)
    {
        // The version is written but Import does not check it. The update source is written as its
        // enum name without the first two characters, and Import puts "ul" back before parsing.
        JsonObject json = new()
        {
            ["format"] = Format,
            ["version"] = 1,
            ["general"] = new JsonObject
            {
                ["styleName"] = settings.StyleName,
                ["labelPrinter"] = settings.LabelPrinter,
                ["languageCode"] = settings.LanguageCode,
                ["peAddress"] = settings.PEAddress,
                ["plmAddress"] = settings.PLMAddress
            },
            ["database"] = new JsonObject
            {
                ["server"] = settings.Server,
                ["port"] = settings.Port,
                ["name"] = settings.DatabaseName,
                ["user"] = settings.Root,
                ["password"] = settings.EncodePassword(settings.DBPassword),
                ["networkPath"] = settings.NetworkPath
            },
            ["update"] = new JsonObject
            {
                ["source"] = settings.UpdateSource.ToString().Substring(2),
                ["url"] = settings.UpdateUrl
            }
        };
        // Written as UTF-8 without a byte-order mark.
        File.WriteAllText(fileName, json.ToJsonString(Options), new UTF8Encoding(encoderShouldEmitUTF8Identifier: false));
    }

    public static bool Import(SettingsFile settings, string fileName)
    {
        try
        {
            var bytes = File.ReadAllBytes(fileName);
            // The whole file is read as bytes first so the legacy header can be checked before any
            // JSON parsing; the JSON path then reads the file again as text.
            if (IsLegacy(bytes))
            {
                return ImportLegacy(settings, bytes);
            }
            // A file that is not a JSON object, or whose "format" is not exactly DalreTecConfig,
            // is rejected before any setting changes. A non-string format value throws, and the
            // exception is caught below, which also gives false.
            if (JsonNode.Parse(File.ReadAllText(fileName, Encoding.UTF8)) is not JsonObject json || (string)json["format"] != Format)
            {
                return false;
            }
            if (json["general"] is JsonObject g)
            {
                settings.StyleName = Text(g, "styleName", settings.StyleName);
                settings.LabelPrinter = Text(g, "labelPrinter", settings.LabelPrinter);
                settings.LanguageCode = Text(g, "languageCode", settings.LanguageCode);
                settings.PEAddress = Text(g, "peAddress", settings.PEAddress);
                settings.PLMAddress = Text(g, "plmAddress", settings.PLMAddress);
            }
            if (json["database"] is JsonObject d)
            {
                settings.Server = Text(d, "server", settings.Server);
                // ToString accepts the port either as a JSON number or as a string, e.g. 5432 or
                // "5432"; anything that does not parse leaves Port unchanged.
                if (d["port"] is JsonNode port && int.TryParse(port.ToString(), out var parsedPort)) settings.Port = parsedPort;
                settings.DatabaseName = Text(d, "name", settings.DatabaseName);
                settings.Root = Text(d, "user", settings.Root);
                // The password is decoded from the encoded form that Export writes.
                if (d["password"] is JsonNode pw ) settings.DBPassword = settings.DecodePassword(pw.ToString());
                // NetworkPath goes through its setter, so a path whose folders do not exist ends
                // up as "".
                settings.NetworkPath = Text(d, "networkPath", settings.NetworkPath);
            }
            if (json["update"] is JsonObject u)
            {
                // The name is matched case-insensitively after "ul" is prefixed; an unknown name
                // leaves UpdateSource unchanged.
                if (u["source"] is JsonNode source && Enum.TryParse<UpdateSource>("ul" + source.ToString(), true, out var parsedSource))
                    settings.UpdateSource = parsedSource;
                settings.UpdateUrl = Text(u, "url", settings.UpdateUrl);
            }
            return true;
        }
        catch (Exception ex) when (ex is JsonException || ex is IOException || ex is FormatException || ex is InvalidOperationException || ex is ArgumentException)
        {
            // Read and parse errors return false, but groups assigned before the error keep their
            // new values.
            return false;
        }
    }

    private static string Text(JsonObject node, string name, string current)
    {
        return node[name] is JsonNode value ? value.ToString() : current;
    }

    private static bool IsLegacy(byte[] bytes)
    {
        // A file shorter than the header cannot be legacy, and the length check also keeps
        // GetString inside the array.
        return bytes.Length >= LegacyHeader.Length * 2 && Encoding.Unicode.GetString(bytes, 0, LegacyHeader.Length * 2) == LegacyHeader;
    }

    private static bool ImportLegacy(SettingsFile settings, byte[] bytes)
    {
        // Reading starts after the header of 8 two-byte characters, at byte 16. Each field is a
        // 4-byte length followed by that many bytes of UTF-16 text, so a 3-character field takes 4
        // + 6 bytes.
        var pos = LegacyHeader.Length * 2;
        string Read()
        {
            var n = BitConverter.ToUInt32(bytes, pos);
            pos += 4;
            var s = Encoding.Unicode.GetString(bytes, pos, (int)n);
            pos += (int)n;
            return s;
        }
        try
        {
            // The fields must appear in this order. Running past the end throws an
            // ArgumentException, and a bad port throws a FormatException or OverflowException;
            // each becomes false, with the earlier fields already assigned.
            settings.Server = Read();
            settings.Port = int.Parse(Read());
            settings.DatabaseName = Read();
            settings.Root = Read();
            settings.DBPassword = settings.DecodePassword(Read());
            settings.NetworkPath = Read();
            return true;
        }
        catch (Exception ex) when (ex is ArgumentException || ex is FormatException || ex is OverflowException)
        {
            return false;
        }
    }
}
