using System;
using System.Collections.Generic;
using System.Text.Json;

namespace UWDataImport.UWData
{
  /// <summary>
  /// JSON read into plain values: an object is a Dictionary&lt;string, object&gt;, an array a
  /// List&lt;object&gt;, a number a double, and a string, bool or null as itself.
  /// </summary>
  public static class UWJsonReader
  {
    private static readonly JsonDocumentOptions msOptions = new JsonDocumentOptions
    {
      // Files are edited by hand: comments and a trailing comma are forgiven.
      CommentHandling = JsonCommentHandling.Skip,
      AllowTrailingCommas = true
    };

    /// <summary>The top-level object, or null with psError saying why: no JSON, or JSON that is no object.</summary>
    public static Dictionary<string, object> TryParseObject(string psJson, out string psError)
    {
      psError = null;
      if (string.IsNullOrWhiteSpace(psJson))
      {
        psError = "empty file";
        return null;
      }
      try
      {
        using (JsonDocument lODocument = JsonDocument.Parse(psJson, msOptions))
        {
          if (lODocument.RootElement.ValueKind != JsonValueKind.Object)
          {
            psError = "the file holds no JSON object";
            return null;
          }
          return (Dictionary<string, object>) fValue(lODocument.RootElement);
        }
      }
      catch (JsonException lOException)
      {
        psError = "not JSON (line " + ((lOException.LineNumber ?? 0) + 1) + "): " + lOException.Message;
        return null;
      }
    }

    /// <summary>The string under the key; null when it is missing or no string.</summary>
    public static string GetString(Dictionary<string, object> pOObject, string psKey)
    {
      return pOObject != null && pOObject.TryGetValue(psKey, out object lOValue) ? lOValue as string : null;
    }

    /// <summary>The number under the key; pdDefault when it is missing or no number.</summary>
    public static double GetNumber(Dictionary<string, object> pOObject, string psKey, double pdDefault)
    {
      return pOObject != null && pOObject.TryGetValue(psKey, out object lOValue) && lOValue is double ldValue
        ? ldValue : pdDefault;
    }

    public static Dictionary<string, object> GetObject(Dictionary<string, object> pOObject, string psKey)
    {
      return pOObject != null && pOObject.TryGetValue(psKey, out object lOValue)
        ? lOValue as Dictionary<string, object> : null;
    }

    public static List<object> GetList(Dictionary<string, object> pOObject, string psKey)
    {
      return pOObject != null && pOObject.TryGetValue(psKey, out object lOValue) ? lOValue as List<object> : null;
    }

    /// <summary>
    /// The strings under the key, never null: a single string counts as a list of one, and the
    /// entries of a list that are no strings are left out.
    /// </summary>
    public static List<string> GetStrings(Dictionary<string, object> pOObject, string psKey)
    {
      List<string> lOStrings = new List<string>();
      if (pOObject == null || !pOObject.TryGetValue(psKey, out object lOValue))
        return lOStrings;
      if (lOValue is string lsOne)
        lOStrings.Add(lsOne);
      else if (lOValue is List<object> lOList)
      {
        foreach (object lOItem in lOList)
        {
          if (lOItem is string lsItem)
            lOStrings.Add(lsItem);
        }
      }
      return lOStrings;
    }

    private static object fValue(JsonElement pOElement)
    {
      switch (pOElement.ValueKind)
      {
        case JsonValueKind.Object:
        {
          // A key given twice keeps its last value.
          Dictionary<string, object> lOObject = new Dictionary<string, object>(StringComparer.Ordinal);
          foreach (JsonProperty lOProperty in pOElement.EnumerateObject())
            lOObject[lOProperty.Name] = fValue(lOProperty.Value);
          return lOObject;
        }
        case JsonValueKind.Array:
        {
          List<object> lOList = new List<object>();
          foreach (JsonElement lOItem in pOElement.EnumerateArray())
            lOList.Add(fValue(lOItem));
          return lOList;
        }
        case JsonValueKind.String: return pOElement.GetString();
        case JsonValueKind.Number: return pOElement.GetDouble();
        case JsonValueKind.True: return true;
        case JsonValueKind.False: return false;
        default: return null;
      }
    }
  }
}
