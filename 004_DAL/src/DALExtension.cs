/*
 * Extension helpers for the data layer: fixed date text formats, a lazy first-per-key filter,
 * finding the Entity Framework ObjectContext an entity belongs to, and turning blank strings into
 * null. The two context helpers take the same path: they take the entity's first related end,
 * build its source query and read the context from that query.
 */
using System;
using System.Collections.Generic;
using System.Data.Objects;
using System.Data.Objects.DataClasses;
using System.Linq;

namespace DAL
{
    public static class DALExtension
    {
        public static String ToDateString(this DateTime dt)
        {
            return dt.ToString("dd.MM.yyyy");
        }

        public static String ToDateTimeString(this DateTime dt)
        {
            // HH is the 24-hour clock, so a time at 3 pm prints its hour as 15.
            return dt.ToString("dd.MM.yyyy HH:mm:ss");
        }

        public static IEnumerable<TSource> DistinctBy<TSource, TKey>
             (this IEnumerable<TSource> source, Func<TSource, TKey> keySelector)
        {
            // Elements are yielded lazily as the caller enumerates. The first element for each key
            // wins, later ones with an equal key are dropped, and the order of first occurrence is
            // kept.
            HashSet<TKey> knownKeys = new HashSet<TKey>();
            foreach (TSource element in source)
            {
                // Add returns false for a key already seen, which is what filters the element out.
                if (knownKeys.Add(keySelector(element)))
                {
                    yield return element;
                }
            }
        }

        public static ObjectContext GetContext(this IEntityWithRelationships entity)
        {
            if (entity == null)
            {
                throw new ArgumentNullException("entity");
            }

            // An entity with no relationships has no related end to reach a context through, so
            // null is returned.
            var relatedEnd = entity.RelationshipManager.GetAllRelatedEnds().FirstOrDefault();
            if (relatedEnd == null)
            {
                return null;
            }

            // The source query carries the context of the related end; if it isn't an ObjectQuery
            // there is no context to read.
            var sourceQuery = relatedEnd.CreateSourceQuery() as ObjectQuery;
            if (sourceQuery == null)
            {
                return null;
            }

            var context = sourceQuery.Context;
            return context;
        }

        public static String GetContextUniqueId(this IEntityWithRelationships entity)
        {
            if (entity == null)
            {
                throw new ArgumentNullException("entity");
            }

            // Unlike GetContext, the failure cases differ by return value: null with no related
            // end, "Unknown - Null!" without an ObjectQuery, and "Unknown!" when the context is of
            // another type.
            var relatedEnd = entity.RelationshipManager.GetAllRelatedEnds().FirstOrDefault();
            if (relatedEnd == null)
            {
                return null;
            }

            var sourceQuery = relatedEnd.CreateSourceQuery() as ObjectQuery;
            if (sourceQuery == null)
            {
                return "Unknown - Null!";
            }

            if (sourceQuery.Context is TORVANOREntities)
            {
                string sUniqueid = (sourceQuery.Context as TORVANOREntities).UniqueId;
                return sUniqueid;
            }
            else
                return "Unknown!";
        }

        public static String ToNullIfEmpty(this string s)
        {
            // Whitespace-only input counts as empty, so "  " becomes null while " a " is returned
            // unchanged.
            if (string.IsNullOrWhiteSpace(s))
            {
                return null;
            }
            return s;
        }
    }
}
