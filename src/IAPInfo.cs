// IAPInfo.cs

using System.Collections.Generic;

using Melvezo;

using Newtonsoft.Json;

using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


public class IAPInfo
{
    /// <summary>
    /// Purchases recorded when the store reports success and removed once they are consumed,
    /// persisted through Serialize and Deserialize.
    /// </summary>
    public List<IAPRecord> IAPRecords = new List<IAPRecord>();

    public class IAPRecord
    {
        public string productId;
        public string originalJson;
        public string signature;
    }


    #region : Json Serialize, Deserialize

    /// <summary>
    /// Expects the layout Serialize writes: reads Count, then ProductId, OriginalJson and Signature
    /// for each record, in that order. A record whose id is empty, or whose base64 fields decode to
    /// empty (malformed base64 included), is not added. Existing records are cleared only when the
    /// IAPRecords property is found.
    /// </summary>
    public void Deserialize(JsonTextReader json_reader)
    {
        if( json_reader.FindProperty("IAPRecords", true) )
        {
            IAPRecords.Clear();

            int count = 0;
            json_reader.FindObject("Count", out count);
            for( int i = 0; i < count; i++ )
            {
                IAPRecord ri = new IAPRecord();

                string productId = string.Empty;
                json_reader.FindObject("ProductId", out productId);
                ri.productId = productId;
                if (string.IsNullOrEmpty(ri.productId))
                    continue;
                
                string rawOriginalJson = string.Empty;
                json_reader.FindObject("OriginalJson", out rawOriginalJson );
                ri.originalJson = Helper.Base64Decode(rawOriginalJson);
                if (string.IsNullOrEmpty(ri.originalJson))
                    continue;

                string rawSignature = string.Empty;
                json_reader.FindObject("Signature", out rawSignature);
                ri.signature = Helper.Base64Decode(rawSignature);
                if (string.IsNullOrEmpty(ri.signature))
                    continue;

                IAPRecords.Add(ri);
            }
        }
    }

    /// <summary>
    /// Writes Count before the records so Deserialize knows how many to read; every record object
    /// is named Record, and the JSON and signature are stored base64-encoded to match the decoding
    /// on load.
    /// </summary>
    public void Serialize(JsonTextWriter json_writer)
    {
        json_writer.WriteStartObject("IAPRecords");
        json_writer.WriteKeyValue("Count", IAPRecords.Count);

        for (int i = 0; i < IAPRecords.Count; i++)
        {
            IAPRecord ri = IAPRecords[i];

            json_writer.WriteStartObject("Record");            
            json_writer.WriteKeyValue("ProductId", ri.productId);
            json_writer.WriteKeyValue("OriginalJson", Helper.Base64Encode(ri.originalJson));
            json_writer.WriteKeyValue("Signature", Helper.Base64Encode(ri.signature));
            json_writer.WriteEndObject();
        }

        json_writer.WriteEndObject();
    }

    #endregion
    
    /// <summary>
    /// There is no duplicate check, so several records may share a productId; lookups elsewhere use
    /// Find, which returns the first match.
    /// </summary>
    public void AddIAPRecord(string productId, string originalJson, string signature)
    {
        IAPRecord record = new IAPRecord { productId = productId, originalJson = originalJson, signature = signature };
        IAPRecords.Add(record);
    }

    /// <summary>
    /// Removes by productId through a predicate overload of Remove.
    /// </summary>
    public void RemoveIAPRecord(string productId)
    {
        string _param_id = productId;
        IAPRecords.Remove(x => x.productId == _param_id);
    }
}
