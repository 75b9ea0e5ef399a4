/*
 * Static helpers for the business layer: shortening and joining strings, a cast whose target type
 * is inferred from an example value, and extensions for an Entity Framework ObjectContext.
 * AttachUpdated merges a detached entity into a context. It first copies the entity's scalar
 * values onto the tracked copy, then calls ApplyReferencePropertyChanges to copy its single-valued
 * reference keys. Nothing is saved here; the caller still has to call SaveChanges.
 */
using DAL;
using System.Data;
using System.Data.Objects;
using System.Data.Objects.DataClasses;

namespace BLL
{
    public static class BLLExtensionMethods
    {
        /// <summary>
        /// The example argument is never read; it only lets the compiler infer T, so a value can be
        /// cast to a type that cannot be named in code, such as an anonymous type. If obj is not a
        /// T, the cast throws InvalidCastException.
        /// </summary>
        public static T CastByExample<T>(this object obj, T example)
        {
            return (T)obj;
        }

        /// <summary>
        /// Works through ref on the caller's variable. An empty result simply takes Add; otherwise
        /// the delimiter plus one space goes in between, so "a" with delim "," and Add "b" gives
        /// "a, b".
        /// </summary>
        public static void AddToSeperatedString(ref string result, string Add, string delim)
        {
            if(result.Length == 0)
            {
                result = Add;
            }
            else
            {
                result = result + delim + " " + Add;
            }
        }

        /// <summary>
        /// Null gives an empty string and text shorter than count comes back unchanged. A negative
        /// count reaches Substring and throws.
        /// </summary>
        public static string TopChars(this string str, int count)
        {
            if (str == null)
            {
                return "";
            }
            else if (str.Length < count)
            {
                return str;
            }
            else
            {
                return str.Substring(0, count);
            }
        }

        /// <summary>
        /// Unlike the shorter case, a string whose length equals count takes the else branch, so
        /// "abc" with count 3 gives "abc...".
        /// </summary>
        public static string TopCharsDots(this string str, int count)
        {
            if (str == null)
            {
                return "";
            }
            else if (str.Length < count)
            {
                return str;
            }
            else
            {
                return str.Substring(0, count) + "...";
            }
        }


        public static void LoadMetadataFromAssembly(this ObjectContext context)
        {
            context.MetadataWorkspace.LoadFromAssembly(context.GetType().Assembly);
        }
        /// <summary>
        /// Does nothing unless the entity is detached. TryGetObjectByKey finds the tracked copy,
        /// loading it from the store if it is not in the context yet. ApplyCurrentValues then
        /// copies the detached entity's scalar values onto that copy. A key that exists in neither
        /// the context nor the store raises ObjectNotFoundException.
        /// </summary>
        public static void AttachUpdated(this ObjectContext context, EntityObject detachedEntity)
        {
            if (detachedEntity.EntityState ==
               EntityState.Detached)
            {
                object currentEntityInDb = null;
                if (context.TryGetObjectByKey(
                      detachedEntity.EntityKey,
                      out currentEntityInDb))
                {
                    context.ApplyCurrentValues(
                      detachedEntity.EntityKey.EntitySetName,
                      detachedEntity);

                    IEntityWithRelationships entityWithRelationships = detachedEntity as IEntityWithRelationships;
                    IEntityWithRelationships currentEntityWithRelationships = currentEntityInDb as IEntityWithRelationships;

                    if (entityWithRelationships != null &&
                      currentEntityWithRelationships != null)
                    {
                        context.ApplyReferencePropertyChanges(
                          entityWithRelationships,
                          currentEntityWithRelationships);
                    }
                }
                else
                {
                    throw new ObjectNotFoundException();
                }
            }
        }
        /// <summary>
        /// Walks the tracked entity's related ends and handles only single-valued EntityReference
        /// ends; collection ends are skipped. For each one, it finds the matching end on the
        /// detached entity by relationship name and target role name, then copies that end's
        /// EntityKey, null included, onto the tracked reference.
        /// </summary>
        private static void ApplyReferencePropertyChanges(this ObjectContext context, IEntityWithRelationships newEntity, IEntityWithRelationships oldEntity)
        {
            foreach (var oldRelatedEnd in oldEntity.RelationshipManager.GetAllRelatedEnds())
            {
                var oldRef = oldRelatedEnd as EntityReference;

                if (oldRef != null)
                {
                    var newRef = newEntity.RelationshipManager.GetRelatedEnd(oldRef.RelationshipName, oldRef.TargetRoleName)
                                                             as EntityReference;

                    if (newRef != null)
                    {
                        oldRef.EntityKey = newRef.EntityKey;
                    }
                }
            }
        }
    }
}
