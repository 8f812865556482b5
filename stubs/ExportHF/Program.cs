// Stand-in for ExportHF.exe, the outside tool that reads the previous version's database files
// (.fic). No served package reads that format: this stand-in takes as its "database" a folder of
// <Table>.fic files, each holding the JSON array of that table's rows, and writes what the real
// tool writes: one <Table>.json per table and _rapport.json, with the same command line and exit
// codes (0 ok, 1 bad parameters or output not writable, 2 source not found, 3 no .fic file,
// 4 extraction incomplete).
using System.Text.Json;
using System.Text.Json.Nodes;

string? source = null, sortie = null;
for (int i = 0; i + 1 < args.Length; i += 2)
{
    switch (args[i])
    {
        case "--source": source = args[i + 1]; break;
        case "--out": sortie = args[i + 1]; break;
        case "--format" when args[i + 1] != "json": return 1;
    }
}
if (source is null || sortie is null) return 1;
if (!Directory.Exists(source)) return 2;

string[] fichiers = Directory.GetFiles(source, "*.fic");
if (fichiers.Length == 0) return 3;

try
{
    Directory.CreateDirectory(sortie);
}
catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
{
    return 1;
}

var rapport = new JsonArray();
bool complet = true;
foreach (string fichier in fichiers)
{
    string nom = Path.GetFileName(fichier);
    string statut = "OK";
    try
    {
        // Only a JSON array of rows is a readable table.
        if (JsonNode.Parse(File.ReadAllText(fichier)) is not JsonArray lignes)
            throw new JsonException("pas un tableau de lignes");
        File.WriteAllText(Path.Combine(sortie, Path.GetFileNameWithoutExtension(fichier) + ".json"),
            lignes.ToJsonString());
    }
    catch (Exception ex) when (ex is JsonException or IOException)
    {
        statut = "Illisible : " + ex.Message;
        complet = false;
    }
    rapport.Add(new JsonObject { ["nom"] = nom, ["statut"] = statut });
}
File.WriteAllText(Path.Combine(sortie, "_rapport.json"), new JsonObject { ["fichiers"] = rapport }.ToJsonString());
return complet ? 0 : 4;
