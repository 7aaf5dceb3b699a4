/*
 * Builds one binary serializer per message type from static Serialize/Deserialize pairs found by
 * reflection on a host type. Initialize collects static methods whose second parameter derives
 * from MessageBase, pairs Serialize and Deserialize by that type through SortMethodByType, and
 * wraps each pair in a Serializer<T> keyed by the message type. Serialize and Deserialize then
 * look up by exact type; a type with no entry logs an error and returns nothing, or null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;

namespace Melvezo
{
  public class MessageSerializer
  {
    Dictionary<Type, ISerializer> serializerDictionary = new Dictionary<Type, ISerializer>();

    public MessageSerializer()
    { }

    public void Initialize<T>()
    {
      // Clearing first lets Initialize be called again to rebuild from a different host type.
      serializerDictionary.Clear();

      Type type = typeof(T);
      MethodInfo[] methodInfos = type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);

      List<MethodInfo> serializeMethods = new List<MethodInfo>();
      List<MethodInfo> deserializeMethods = new List<MethodInfo>();

      for (int i = 0; i < methodInfos.Length; ++i)
      {
        MethodInfo methodInfo = methodInfos[i];

        ParameterInfo[] parameterInfos = methodInfo.GetParameters();
        // The message must be the second parameter, with the writer or reader first.
        if (parameterInfos.Length < 2)
          continue;

        ParameterInfo messageParameterInfo = parameterInfos[1];
        if (messageParameterInfo.ParameterType.IsSubclassOf(typeof(MessageBase)) == false)
          continue;

        if (methodInfo.Name == "Serialize")
          serializeMethods.Add(methodInfo);
        else if (methodInfo.Name == "Deserialize")
          deserializeMethods.Add(methodInfo);
      }

      SortMethodByType(serializeMethods, deserializeMethods);

      // After sorting, index i in both lists refers to the same message type.
      for (int i = 0; i < serializeMethods.Count; ++i)
      {
        MethodInfo serializeMethodInfo = serializeMethods[i];
        MethodInfo deserializeMethodInfo = deserializeMethods[i];

        Type parameterType = serializeMethodInfo.GetParameters()[1].ParameterType;
        CreateSerializer(parameterType, serializeMethodInfo, deserializeMethodInfo);
      }
    }

    public bool IsSupported(Type type)
    {
      // Matches exact types only, so a subclass of a supported message is reported unsupported.
      bool isSupported = serializerDictionary.GetOrDefault(type) != null;
      return isSupported;
    }

    public void Serialize(BinaryWriter writer, MessageBase message)
    {
      Type type = message.GetType();
      ISerializer serializer = serializerDictionary.GetOrDefault(type);
      if (serializer == null)
      {
        Debug.LogError("MessageSerializer.Serialize(): No such type: " + type.FullName);
        return;
      }

      serializer.Serialize(writer, message);
    }

    public MessageBase Deserialize<T>(BinaryReader reader)
    {
      return Deserialize(reader, typeof(T));
    }

    public MessageBase Deserialize(BinaryReader reader, Type type)
    {
      ISerializer serializer = serializerDictionary.GetOrDefault(type);
      if (serializer == null)
      {
        Debug.LogError("MessageSerializer.Deserialize(): No such type: " + type.FullName);
        return null;
      }

      return serializer.Deserialize(reader);
    }

    interface ISerializer
    {
      System.Type type { get; }
      void Initialize(object seriFunc, object deseriFunc);
      void Serialize(BinaryWriter writer, MessageBase msg);
      MessageBase Deserialize(BinaryReader reader);
    }

    private class Serializer<T> : ISerializer
      where T : MessageBase
    {
      Action<BinaryWriter, T> serializeFunc;
      Func<BinaryReader, T, MessageBase> deserializeFunc;

      public Type type { get { return typeof(T); } }
      public void Initialize(object seriFunc, object deseriFunc)
      {
        serializeFunc = (Action<BinaryWriter, T>)seriFunc;
        deserializeFunc = (Func<BinaryReader, T, MessageBase>)deseriFunc;
      }

      public void Serialize(BinaryWriter writer, MessageBase msg)
      {
        serializeFunc(writer, msg as T);
      }

      public MessageBase Deserialize(BinaryReader reader)
      {
        // The typed second argument is always passed as null.
        return deserializeFunc(reader, null);
      }
    }

    /// <summary>
    /// Reorders list2 to line up with list1 and drops list1 entries with no partner; for example,
    /// list1 [Ser(A), Ser(B)] and list2 [De(B)] leave Ser(A) unmatched, so it is removed, i steps
    /// back to 0, Ser(B) then matches, and both lists end up holding just the B pair.
    /// </summary>
    void SortMethodByType(List<MethodInfo> list1, List<MethodInfo> list2)
    {
      List<MethodInfo> sorted = new List<MethodInfo>(list1.Count);

      for (int i = 0; i < list1.Count; ++i)
      {
        MethodInfo list1methodInfo = list1[i];
        Type list1ParameterType = list1methodInfo.GetParameters()[1].ParameterType;               //두번째가 메시지

        for (int j = 0; j < list2.Count; ++j)
        {
          MethodInfo list2methodInfo = list2[j];
          Type list2ParameterType = list2methodInfo.GetParameters()[1].ParameterType;             //두번째가 메시지

          if (list2ParameterType == list1ParameterType)
          {
            sorted.Add(list2methodInfo);
            break;
          }
        }

        // Each kept list1 entry adds exactly one match, so a count short of i + 1 means no
        // Deserialize was found.
        if (sorted.Count != i + 1)
        {
          Debug.LogError("MessageSerializer.SortMethodByType(): Can't find Deserialize(): " + list1ParameterType.FullName);
          list1.RemoveAt(i);
          --i;
          continue;
        }
      }

      // Deserialize methods with no matching Serialize are dropped here.
      list2.Clear();
      list2.AddRange(sorted);
    }

    void CreateSerializer(Type type, MethodInfo serializeMethod, MethodInfo deserializeMethod)
    {
      Type serializeMethodType = typeof(Action<,>).MakeGenericType(new Type[2] { typeof(BinaryWriter), type });
      // With throwOnBindFailure false, a wrong signature yields a null delegate instead of an
      // exception.
      Delegate serializeMethodDelegate = Delegate.CreateDelegate(serializeMethodType, serializeMethod, false);
      
      Type deserializeMethodType = typeof(Func<,,>).MakeGenericType(new Type[3] { typeof(BinaryReader), type, typeof(MessageBase) });
      Delegate deserializeMethodDelegate = Delegate.CreateDelegate(deserializeMethodType, deserializeMethod, false);

      Type serializerType = typeof(Serializer<>).MakeGenericType(new Type[1] { type });
      ConstructorInfo[] cons = serializerType.GetConstructors();

      // Serializer<T> declares no constructor, so its only one is the implicit parameterless
      // constructor.
      ISerializer serializerNonGeneric = cons[0].Invoke(null) as ISerializer;
      serializerNonGeneric.Initialize(serializeMethodDelegate, deserializeMethodDelegate);
      // Dictionary.Add throws if a second pair for the same message type is found.
      serializerDictionary.Add(type, serializerNonGeneric);
    }
  }

}
