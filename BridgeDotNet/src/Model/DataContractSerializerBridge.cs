/*
 * Writes any object as XML to the given writer, using a DataContractSerializer built for the
 * object's runtime type.
 */
using System;
using System.Xml;
using System.Runtime.Serialization;

namespace BridgeDotNet.Model {
    public static class DataContractSerializerBridge {
        public static void Serialize(XmlWriter Writer, object Object) {
            DataContractSerializer ds = new DataContractSerializer(Object.GetType());
            ds.WriteObject(Writer, Object);
        }
    }
}
