// Stand-in for the game backend's quests (part of the GameServer stand-in): the quests its
// operators define (AddQuest), each player's progress on them, sent as counts per event
// (UpdateQuests), a quest finishing when its count reaches the target, and the reward of a
// finished quest paid once, on its first claim (ClaimQuest). The operators' quests ship in
// OperatorQuests.json beside it (loaded by ServerHost.Start).
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
    public partial class GameServer
    {
        private class QuestProgress
        {
            public int Progress;
            public long FinishedAt;
            public bool Claimed;
        }

        private readonly List<JsonObject> questDefinitions = new List<JsonObject>();
        private readonly Dictionary<string, Dictionary<string, QuestProgress>> questProgress = new Dictionary<string, Dictionary<string, QuestProgress>>();
        private readonly Dictionary<string, long> questStart = new Dictionary<string, long>();

        /// <summary>
        /// A quest as the operators define it: {id, name, description, event, target,
        /// reward_currency, reward_amount}.
        /// </summary>
        public void AddQuest(string json)
        {
            lock (gate) questDefinitions.Add(JsonNode.Parse(json).AsObject());
        }

        /// <summary>
        /// The quests the operators define, from a data file (a JSON array of AddQuest's objects),
        /// added when the server holds none yet.
        /// </summary>
        public void AddOperatorQuests(string file)
        {
            if (questDefinitions.Count > 0 || !System.IO.File.Exists(file)) return;
            foreach (var quest in JsonNode.Parse(System.IO.File.ReadAllText(file)).AsArray()) AddQuest(quest.ToJsonString());
        }

        private (int, string) Quests(string endpoint, Dictionary<string, string> fields)
        {
            var user = Get(fields, "user") ?? Get(fields, "client_device");
            if (string.IsNullOrEmpty(user)) return (400, Error("no user"));
            if (!questProgress.TryGetValue(user, out var progress)) questProgress[user] = progress = new Dictionary<string, QuestProgress>();
            if (!questStart.ContainsKey(user)) questStart[user] = Now();
            var answer = new JsonObject();

            if (endpoint == "UpdateQuests")
            {
                var events = JsonNode.Parse(Get(fields, "events") ?? "{}").AsObject();
                foreach (var quest in questDefinitions)
                {
                    var count = events[(string)quest["event"]];
                    if (count == null) continue;
                    var state = Progress(progress, quest);
                    if (state.FinishedAt > 0) continue;
                    state.Progress = System.Math.Min((int)quest["target"], state.Progress + int.Parse(count.ToString()));
                    if (state.Progress >= (int)quest["target"]) state.FinishedAt = Now();
                }
            }
            else if (endpoint == "ClaimQuest")
            {
                var quest = questDefinitions.FirstOrDefault(q => (string)q["id"] == Get(fields, "id"));
                if (quest == null) return (404, Error("unknown quest"));
                var state = Progress(progress, quest);
                var pays = state.FinishedAt > 0 && !state.Claimed;
                state.Claimed |= pays;
                answer["claimed"] = pays;
                answer["reward_currency"] = (string)quest["reward_currency"];
                answer["reward_amount"] = pays ? (int)quest["reward_amount"] : 0;
            }

            answer["start_timestamp"] = questStart[user];
            answer["quests"] = new JsonArray(questDefinitions.Select(quest =>
            {
                var state = Progress(progress, quest);
                var node = quest.DeepClone().AsObject();
                node["progress"] = state.Progress;
                node["finished"] = state.FinishedAt > 0;
                node["finished_at"] = state.FinishedAt;
                node["claimed"] = state.Claimed;
                return (JsonNode)node;
            }).ToArray());
            return (200, Data(answer));
        }

        private static QuestProgress Progress(Dictionary<string, QuestProgress> progress, JsonObject quest)
        {
            var id = (string)quest["id"];
            if (!progress.TryGetValue(id, out var state)) progress[id] = state = new QuestProgress();
            return state;
        }

        private JsonObject SaveQuests()
        {
            return new JsonObject
            {
                ["definitions"] = new JsonArray(questDefinitions.Select(q => q.DeepClone()).ToArray()),
                ["start"] = new JsonObject(questStart.Select(s => KeyValuePair.Create(s.Key, (JsonNode)s.Value))),
                ["progress"] = new JsonObject(questProgress.Select(u => KeyValuePair.Create(u.Key, (JsonNode)new JsonObject(u.Value.Select(p =>
                    KeyValuePair.Create(p.Key, (JsonNode)new JsonObject { ["progress"] = p.Value.Progress, ["finished_at"] = p.Value.FinishedAt, ["claimed"] = p.Value.Claimed })))))),
            };
        }

        private void LoadQuests(JsonObject state)
        {
            questDefinitions.AddRange(state["definitions"].AsArray().Select(q => q.DeepClone().AsObject()));
            foreach (var s in state["start"].AsObject()) questStart[s.Key] = (long)s.Value;
            foreach (var u in state["progress"].AsObject())
            {
                questProgress[u.Key] = u.Value.AsObject().ToDictionary(p => p.Key, p => new QuestProgress
                {
                    Progress = (int)p.Value["progress"], FinishedAt = (long)p.Value["finished_at"], Claimed = (bool)p.Value["claimed"]
                });
            }
        }
    }
}
