/*
 * A question attached to a Message, identified by its guid and carrying its list of answers.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace SelmeTia
{
    namespace Models.Helpers
    {
        public class Question
        {
            [JsonProperty(PropertyName = "guid")]
            public String Guid;

            [JsonProperty(PropertyName = "answers")]
            public List<Answer> Answers;
        }
    }
}
