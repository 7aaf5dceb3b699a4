using System.IO;
using Newtonsoft.Json;

namespace Melvezo
{
  public abstract class LocalJsonStorage : LocalStorage
  {
    // 상속한 클래스에서 데이터를 파일에 저장하는 방법을 정의한다.
    protected abstract void Serialize(JsonTextWriter writer);

    // 파일에서 받은 데이터를 상속한 클래스의 멤버로 복원하는 방법을 정의한다.
    protected abstract void Deserialize(JsonTextReader reader);

    /// <summary>
    /// Overwrites any existing file at FilePath and returns true whenever no exception escapes.
    /// </summary>
    public override bool Save()
    {
      using (JsonTextWriter writer = new JsonTextWriter(new StreamWriter(FilePath)))
      {
        Serialize(writer);
        writer.Close();
      }

      return true;
    }

    public override bool Load()
    {
      // The text is only used to tell a missing file from an empty one; parsing reopens the file
      // as a stream.
      string jsonText = ResourcesEx.LoadTextFromHDD(FilePath);

      if (jsonText == null) // 파일이 없다.
      {
        return false;
      }

      if (jsonText.Length == 0) // 파일은 있지만 빈 파일이다.
      {
        return false;
      }

      using (StreamReader streamReader = new StreamReader(FilePath))
      {
        using (JsonTextReader reader = new JsonTextReader(streamReader))
        {
          // json 읽는 순서를 세팅한다.
          if (reader != null)
          {
            Deserialize(reader);
            return true;
          }
        }
      }

      return false;
    }
  }
}
