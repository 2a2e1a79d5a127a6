// Stand-in of the CAD program's API (not the real program): extensible storage. Schemas are
// registered per process by GUID; an entity is a set of named field values of one schema.
using System;
using System.Collections.Generic;

namespace Autodesk.Revit.DB.ExtensibleStorage
{
    public class Field
    {
        internal Field(string name, Type type) { FieldName = name; ValueType = type; }
        public string FieldName { get; }
        public Type ValueType { get; }
    }

    public class FieldBuilder
    {
        internal FieldBuilder(Field field) { Field = field; }
        internal Field Field { get; }
    }

    public class Schema
    {
        private static readonly Dictionary<Guid, Schema> Registry = new Dictionary<Guid, Schema>();
        internal readonly Dictionary<string, Field> Fields = new Dictionary<string, Field>();
        internal Schema(Guid guid, string name) { GUID = guid; SchemaName = name; }
        public Guid GUID { get; }
        public string SchemaName { get; }
        public static Schema Lookup(Guid g) { lock (Registry) return Registry.TryGetValue(g, out var s) ? s : null; }
        internal static Schema Register(Schema s) { lock (Registry) { Registry[s.GUID] = s; return s; } }
        public Field GetField(string name) => Fields.TryGetValue(name, out var f) ? f : null;
    }

    public class SchemaBuilder
    {
        private readonly Guid _guid;
        private readonly List<FieldBuilder> _fields = new List<FieldBuilder>();
        private string _name;
        public SchemaBuilder(Guid g) { _guid = g; }
        public SchemaBuilder SetSchemaName(string n) { _name = n; return this; }
        /// <summary>
        /// The access level is ignored in this stub, whereas Revit keeps it on the schema that
        /// Finish builds.
        /// </summary>
        public SchemaBuilder SetReadAccessLevel(AccessLevel a) => this;
        /// <summary>
        /// Any type is accepted here, whereas Revit allows only a fixed set of field value types
        /// and rejects the rest with an exception.
        /// </summary>
        public FieldBuilder AddSimpleField(string n, Type t) { var f = new FieldBuilder(new Field(n, t)); _fields.Add(f); return f; }

        public Schema Finish()
        {
            if (Schema.Lookup(_guid) != null) throw new Exceptions.ArgumentException("A schema with this GUID already exists.");
            var s = new Schema(_guid, _name);
            foreach (var f in _fields) s.Fields[f.Field.FieldName] = f.Field;
            return Schema.Register(s);
        }
    }

    public class Entity
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();
        public Entity() { }
        public Entity(Schema s) { Schema = s; }
        public Schema Schema { get; }
        public bool IsValid() => Schema != null;
        /// <summary>host: the field values set.</summary>
        public IEnumerable<KeyValuePair<string, object>> Values => _values;

        public void Set<T>(string field, T value) => Set(Schema?.GetField(field) ?? throw new Exceptions.ArgumentException("No field " + field), value);
        public void Set<T>(Field field, T value)
        {
            if (!IsValid()) throw new InvalidOperationException("The entity is not valid.");
            if (field.ValueType != typeof(T)) throw new Exceptions.ArgumentException("The field " + field.FieldName + " holds " + field.ValueType.Name);
            _values[field.FieldName] = value;
        }

        public T Get<T>(string field) => Get<T>(Schema?.GetField(field) ?? throw new Exceptions.ArgumentException("No field " + field));
        public T Get<T>(Field field)
        {
            if (!IsValid()) throw new InvalidOperationException("The entity is not valid.");
            if (_values.TryGetValue(field.FieldName, out var v)) return (T)v;
            return typeof(T) == typeof(string) ? (T)(object)"" : default(T);
        }

        internal Entity Copy()
        {
            var e = new Entity(Schema);
            foreach (var kv in _values) e._values[kv.Key] = kv.Value;
            return e;
        }
    }
}
