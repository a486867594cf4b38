// Stands in for the DynamicJson library (namespace Codeplex.Data), which no registry here serves.
// Only what Form1 calls: DynamicJson.Parse, member access on objects, foreach over arrays.
// The framework's JavaScriptSerializer parses; this only makes its result dynamic.
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Web.Script.Serialization;

namespace Codeplex.Data
{
    public class DynamicJson : DynamicObject
    {
        private readonly IDictionary<string, object> members;

        private DynamicJson(IDictionary<string, object> members)
        {
            this.members = members;
        }

        /// <summary>
        /// Objects come back as DynamicJson, arrays as object[], strings and numbers as they are.
        /// </summary>
        public static dynamic Parse(string json)
        {
            return Wrap(new JavaScriptSerializer().DeserializeObject(json));
        }

        private static object Wrap(object value)
        {
            var obj = value as IDictionary<string, object>;
            if (obj != null) return new DynamicJson(obj);
            var array = value as object[];
            if (array != null) return array.Select(Wrap).ToArray();
            return value;
        }

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            object value;
            bool found = members.TryGetValue(binder.Name, out value);
            result = Wrap(value);
            return found;
        }
    }
}
