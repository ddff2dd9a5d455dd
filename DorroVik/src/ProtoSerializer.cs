/*
 * Saves and loads protobuf-net messages to files or streams through static generic helpers.
 * ProtoSave and ProtoOpen handle the file work. They write any exception to the console and
 * rethrow it, so callers still see the failure.
 */
using System.IO;
using ProtoBuf;

namespace DorroVik
{
    public static class ProtoSerializer
    {
        public static void ProtoSave<T>(T record, string path)
            where T : class
        {
            // A null record writes nothing. The method returns before the file is opened, so an
            // existing file at path is left untouched.
            if (record == null) return;
            try
            {
                // FileMode.Create truncates an existing file or makes a new one.
                using (var file = File.Open(path, FileMode.Create))
                    global::ProtoBuf.Serializer.Serialize(file, record);
            }
            catch (System.Exception x)
            {
                System.Console.WriteLine(x);
                throw;
            }
        }

        public static T ProtoOpen<T>(string path)
            where T : class
        {
            // A null, empty or whitespace path returns null without touching the disk.
            if (string.IsNullOrWhiteSpace(path)) 
                return null;
            try
            {
                using (var file = File.Open(path, FileMode.Open, FileAccess.Read))
                    return global::ProtoBuf.Serializer.Deserialize<T>(file);
            }
            catch (System.Exception x)
            {
                System.Console.WriteLine(x);
                throw;
            }
        }

        public static void Serialize<T> (this T obj, Stream s)
            where T : class
        {
            global::ProtoBuf.Serializer.Serialize(s, obj);
        }
        public static T Deserialize<T>(this Stream s) 
            where T : class
        {
            // Rewinds to the start first, so a stream just written by Serialize can be read back
            // directly. The stream must therefore support seeking.
            s.Position = 0;
            return global::ProtoBuf.Serializer.Deserialize<T>(s);
        }
    }
}
