/*
 * Base for enumerations built as classes: each subclass exposes its values as public static
 * fields, each with an Id and a display Name. Equality, hashing and ordering go by Id, and
 * equality also needs the same runtime type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Lorvodor.Ecr.FiscalizationHR20.Helpers
{
    public abstract class Enumeration<TId> : IComparable where TId : IComparable
    {
        public string Name { get; private set; }
        public TId Id { get; private set; }

        protected Enumeration(TId id, string name)
        {
            Id = id;
            Name = name;
        }

        public override string ToString() => Name;

        public static IEnumerable<T> GetAll<T>() where T : Enumeration<TId>
        {
            // Reads only public static fields declared on T itself, so inherited fields are
            // skipped, and every such field must hold a T or the cast fails.
            var fields = typeof(T).GetFields(BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly);
            return fields.Select(f => f.GetValue(null)).Cast<T>();
        }

        public override bool Equals(object obj)
        {
            var otherValue = obj as Enumeration<TId>;

            if (otherValue == null)
            {
                return false;
            }

            // Values of two different subclasses with the same Id are unequal, though they still
            // hash alike.
            var typeMatches = GetType().Equals(obj.GetType());
            var valueMatches = Id.Equals(otherValue.Id);

            return typeMatches && valueMatches;
        }

        public override int GetHashCode() => Id.GetHashCode();

        public int CompareTo(object other) => Id.CompareTo(((Enumeration<TId>)other).Id);
    }
}
