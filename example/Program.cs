// Example caller of the HexFile library: zip, unzip or xor, as given on the command line.
using System;
using ZenbeRo;

Func<string, string, bool> call = args.Length != 3 ? null : args[0] switch
{
    "zip" => HexFile.Zip,
    "unzip" => HexFile.UnZip,
    "xor" => HexFile.XorFile,
    _ => null,
};
if (call == null)
{
    Console.WriteLine("usage: zip <package> <folder> | unzip <package> <folder> | xor <input> <output>");
    return 2;
}
bool ok = call(args[1], args[2]);
Console.WriteLine($"{args[0]}: {ok}");
if (!ok)
{
    Console.WriteLine(HexFile.Error);
    return 1;
}
return 0;
