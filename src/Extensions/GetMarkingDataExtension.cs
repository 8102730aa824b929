/*
 * Parses a marking code string into seven tag values held in an MKData, choosing among three
 * layouts. A string starting with ### is a list of tag:value pieces separated by |||. A string
 * that has ### later on and also contains ||| has a prefix that becomes the default tag2000, then
 * such a list after its last ###. Any other string becomes tag2000 whole. Each branch logs which
 * layout it took, and the list branches also log every recognised tag to PluginContext.Log.
 */
using System;
namespace Brarovo.Front.Api.PrinterCustom.Extensions
{
    static class GetMarkingDataExtension
    {
        // splits a marking code string into the values of its tags (2000, 2108, 1023, 1262-1265)
        public static MKData GetMarkingData(string markingCode)
        {
            // Every tag starts as an empty string, so callers get empty rather than null for any
            // tag the input does not supply.
            MKData returnedData = new MKData()
            {
                tag2000 = "",
                tag2108 = "",
                tag1023 = "",
                tag1262 = "",
                tag1263 = "",
                tag1264 = "",
                tag1265 = ""
            };
            // A null markingCode throws here, at the first StartsWith call.
            if (markingCode.StartsWith("###"))
            {
                PluginContext.Log.Info($"Marking Code Type 2: {markingCode}");
                // Drops the leading ### and splits on |||, keeping empty pieces; for example
                // ###2000:ABC|||1023:1.5 gives the pieces 2000:ABC and 1023:1.5.
                string[] parameters = markingCode.Substring(3).Split(new string[] { "|||" }, StringSplitOptions.None);
                foreach (var p in parameters)
                {
                    var trimmedParam = p?.Trim();
                    // Empty or all-whitespace pieces, such as the one after a trailing |||, are
                    // skipped, and pieces with an unrecognised prefix match none of the checks
                    // below.
                    if (!string.IsNullOrEmpty(trimmedParam))
                    {
                        // The checks are separate ifs, but the five-character prefixes exclude
                        // each other, so at most one matches; a repeated tag overwrites the
                        // earlier value, and the Length > 5 test makes a bare 2000: yield an empty
                        // string.
                        if (trimmedParam.StartsWith("2000:"))
                        {
                            returnedData.tag2000 = trimmedParam.Length > 5 ? trimmedParam.Substring(5) : "";
                            PluginContext.Log.Info($"Tag 2000: [{returnedData.tag2000}]");
                        }
                        if (trimmedParam.StartsWith("2108:"))
                        {
                            returnedData.tag2108 = trimmedParam.Length > 5 ? trimmedParam.Substring(5) : "";
                            PluginContext.Log.Info($"Tag 2108: [{returnedData.tag2108}]");
                        }
                        if (trimmedParam.StartsWith("1023:"))
                        {
                            returnedData.tag1023 = trimmedParam.Length > 5 ? trimmedParam.Substring(5) : "";
                            PluginContext.Log.Info($"Tag 1023: [{returnedData.tag1023}]");
                        }
                        if (trimmedParam.StartsWith("1262:"))
                        {
                            returnedData.tag1262 = trimmedParam.Length > 5 ? trimmedParam.Substring(5) : "";
                            PluginContext.Log.Info($"Tag 1262: [{returnedData.tag1262}]");
                        }
                        if (trimmedParam.StartsWith("1263:"))
                        {
                            returnedData.tag1263 = trimmedParam.Length > 5 ? trimmedParam.Substring(5) : "";
                            PluginContext.Log.Info($"Tag 1263: [{returnedData.tag1263}]");
                        }
                        if (trimmedParam.StartsWith("1264:"))
                        {
                            returnedData.tag1264 = trimmedParam.Length > 5 ? trimmedParam.Substring(5) : "";
                            PluginContext.Log.Info($"Tag 1264: [{returnedData.tag1264}]");
                        }
                        if (trimmedParam.StartsWith("1265:"))
                        {
                            returnedData.tag1265 = trimmedParam.Length > 5 ? trimmedParam.Substring(5) : "";
                            PluginContext.Log.Info($"Tag 1265: [{returnedData.tag1265}]");
                        }
                    }
                }
            }
            else if (markingCode.Contains("###") && markingCode.Contains("|||"))
            {
                // Format: prefix###param1|||param2|||...
                PluginContext.Log.Info($"Marking Code Type 3: {markingCode}");
                // This branch is reached only when the string does not start with ###, so
                // lastIndex is at least 1. With ABC###1023:5|||2108:0, lastIndex is 3, prefix is
                // ABC and paramPart is 1023:5|||2108:0; any earlier ### stays inside the prefix.
                int lastIndex = markingCode.LastIndexOf("###");
                string prefix = lastIndex > 0 ? markingCode.Substring(0, lastIndex) : "";
                string paramPart = markingCode.Substring(lastIndex + 3);
                if (!string.IsNullOrEmpty(prefix))
                {
                    // The prefix is only a default: an explicit 2000: piece in paramPart replaces
                    // it, because the loop below runs afterwards.
                    returnedData.tag2000 = prefix;
                    PluginContext.Log.Info($"Default Tag 2000 (from prefix): [{returnedData.tag2000}]");
                }
                // If every ||| lies before the last ###, paramPart has no separator and Split
                // returns it as a single piece.
                string[] parameters = paramPart.Split(new string[] { "|||" }, StringSplitOptions.None);
                foreach (var p in parameters)
                {
                    var trimmedParam = p?.Trim();
                    if (!string.IsNullOrEmpty(trimmedParam))
                    {
                        // Same tag handling as the first layout, written as an else-if chain;
                        // results match because the prefixes cannot overlap.
                        if (trimmedParam.StartsWith("2000:"))
                        {
                            returnedData.tag2000 = trimmedParam.Length > 5 ? trimmedParam.Substring(5) : "";
                            PluginContext.Log.Info($"Tag 2000 (explicit): [{returnedData.tag2000}]");
                        }
                        else if (trimmedParam.StartsWith("2108:"))
                        {
                            returnedData.tag2108 = trimmedParam.Length > 5 ? trimmedParam.Substring(5) : "";
                            PluginContext.Log.Info($"Tag 2108: [{returnedData.tag2108}]");
                        }
                        else if (trimmedParam.StartsWith("1023:"))
                        {
                            returnedData.tag1023 = trimmedParam.Length > 5 ? trimmedParam.Substring(5) : "";
                            PluginContext.Log.Info($"Tag 1023: [{returnedData.tag1023}]");
                        }
                        else if (trimmedParam.StartsWith("1262:"))
                        {
                            returnedData.tag1262 = trimmedParam.Length > 5 ? trimmedParam.Substring(5) : "";
                            PluginContext.Log.Info($"Tag 1262: [{returnedData.tag1262}]");
                        }
                        else if (trimmedParam.StartsWith("1263:"))
                        {
                            returnedData.tag1263 = trimmedParam.Length > 5 ? trimmedParam.Substring(5) : "";
                            PluginContext.Log.Info($"Tag 1263: [{returnedData.tag1263}]");
                        }
                        else if (trimmedParam.StartsWith("1264:"))
                        {
                            returnedData.tag1264 = trimmedParam.Length > 5 ? trimmedParam.Substring(5) : "";
                            PluginContext.Log.Info($"Tag 1264: [{returnedData.tag1264}]");
                        }
                        else if (trimmedParam.StartsWith("1265:"))
                        {
                            returnedData.tag1265 = trimmedParam.Length > 5 ? trimmedParam.Substring(5) : "";
                            PluginContext.Log.Info($"Tag 1265: [{returnedData.tag1265}]");
                        }
                    }
                }
            }
            else
            {
                // Plain code with no list: the whole string, untrimmed, becomes tag2000 and the
                // other tags stay empty.
                PluginContext.Log.Info($"Marking Code Type 1: {markingCode} ");
                returnedData.tag2000 = markingCode;
            }
            return returnedData;
        }
        /// <summary>
        /// Holds the seven parsed values as settable strings; GetMarkingData fills each one, with
        /// an empty string for tags absent from the input.
        /// </summary>
        public class MKData
        {
            public string tag2000 { get; set; }
            public string tag2108 { get; set; }
            public string tag1023 { get; set; }
            public string tag1262 { get; set; }
            public string tag1263 { get; set; }
            public string tag1264 { get; set; }
            public string tag1265 { get; set; }
        }
    }
}
