/*
 * Member-map convention that gives every DateTime and DateTime? member a serializer with
 * DateTimeKind.Local, so values come back from BSON as local time.
 */
using System;
using MongoDB.Bson.Serialization.Conventions;
using MongoDB.Bson.Serialization;
using MongoDB.Bson.Serialization.Serializers;

namespace WelnoTix.MongoDbFramework
{
    public class DateTimeAsLocalConvention : ConventionBase, IMemberMapConvention
    {
        public void Apply(BsonMemberMap memberMap)
        {
            if (memberMap.MemberType == typeof(DateTime))
            {
                memberMap.SetSerializer(new DateTimeSerializer(DateTimeKind.Local));
            }
            else if (memberMap.MemberType == typeof(DateTime?))
            {
                // DateTime? members need the nullable wrapper around the same local-kind
                // serializer.
                memberMap.SetSerializer(new NullableSerializer<DateTime>(new DateTimeSerializer(DateTimeKind.Local)));
            }
        }
    }
}
