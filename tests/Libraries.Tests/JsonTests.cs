/*
 * Tests of the JSON serializers (Evrolor.OnlineConsultant.Common) that the program's event args
 * use for their ToString.
 */
using System;
using Evrolor.OnlineConsultant.Common;
using Evrolor.OnlineConsultant.Common.Events;
using Newtonsoft.Json;
using Xunit;

namespace Libraries.Tests
{
	public class JsonTests
	{
		/// <summary>
		/// Its ToString, inherited from SerializableEventArgs, is the JSON under test.
		/// </summary>
		public class VisitorEventArgs : SerializableEventArgs
		{
			public string Site { get; set; }
			public int Count { get; set; }
		}

		public class Broken
		{
			/// <summary>
			/// Reading Value always throws, so any serializer that reads properties fails on this
			/// type.
			/// </summary>
			public string Value { get { throw new InvalidOperationException("broken getter"); } }
		}

		[Fact]
		public void EventArgsRoundTripThroughTheirJson()
		{
			string json = new VisitorEventArgs { Site = "example", Count = 3 }.ToString();
			// The cast works only if the JSON names the concrete type, which TypeNameHandling.All
			// lets the deserializer use.
			var back = (VisitorEventArgs)JsonConvert.DeserializeObject(json,
				new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.All });
			Assert.Equal("example", back.Site);
			Assert.Equal(3, back.Count);
		}

		[Fact]
		public void SafeSerializerGivesTextForAnObjectThatFails()
		{
			Assert.Throws<JsonSerializationException>(() => Evrolor.OnlineConsultant.Common.JsonSerializer.Serialize(new Broken()));
			// Where the plain serializer throws, the safe one returns text beginning with this
			// prefix instead.
			Assert.StartsWith("Newtonsoft.Json.JsonConvert exception:", SafeJsonSerializer.Serialize(new Broken()));
		}
	}
}
