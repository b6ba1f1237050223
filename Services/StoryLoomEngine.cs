using System.Text.Json;
using System.Text.RegularExpressions;
using KidsSafeDesktop.Models;

namespace KidsSafeDesktop.Services;

/// <summary>
/// 织梦引擎：孩子说的原始语句 → 主题 + 关键词抽取 → 孩子愿望主导的四步线性故事。
///
/// 内容质量契约（用户反馈：故事不通顺、孩子说一个东西却冒出四个东西）：
/// 逻辑链固定为 想睡觉 → 小困扰/怪事 → 解决办法 → 安心入睡。
/// 合理性：模板为常见道具录入真实用途。
/// </summary>
public static partial class StoryLoomEngine
{
    [GeneratedRegex(@"[，。！？!?,、.\s]+")]
    private static partial Regex PunctRegex();

    [GeneratedRegex(@"我想听|我要听|我想|我要|想听|请讲|给我讲|讲一个|说一个|编一个|来一个|写一个|关于|有关|的故事|故事|一个|今晚|睡前|晚安|好吗|吧")]
    private static partial Regex FillerRegex();

    /// <summary>
    /// Only the first element of each pair is used. The second is ignored here.
    /// </summary>
    private static string Pick((string, string)[] arr) => arr[Rng.Next(arr.Length)].Item1;

    /// <summary>主题 = 移除「童声词典」命中词与谓词尾巴后的名词。</summary>
    public static string? TopicOf(string? text, LoomIdea? idea = null)
    {
        if (string.IsNullOrWhiteSpace(text)) return null;

        // Punctuation and spaces are stripped first, so filler phrases split by a comma still
        // match as one run.
        string u = PunctRegex().Replace(text, "");
        u = FillerRegex().Replace(u, "");
        if (idea is not null)
        {
            foreach (var (dim, _) in StoryLoomCatalog.Lex)
            {
                string v = idea.Get(dim);
                if (!string.IsNullOrEmpty(v))
                {
                    // Removes the matched word and all its synonyms, so the topic is what is left
                    // once known elements are gone. For example, "小兔子在公园" with role 小兔子 leaves
                    // "在公园".
                    u = u.Replace(v, "", StringComparison.Ordinal);
                    if (StoryLoomCatalog.Synonyms.TryGetValue(v, out var syn))
                        foreach (string s in syn) u = u.Replace(s, "", StringComparison.Ordinal);
                }
            }
            u = u.Trim();
        }
        // A remainder of one character or less is too thin to be a topic. Longer ones are cut to
        // their first 12 characters.
        if (u.Length < 2) return null;
        return u.Length <= 12 ? u : u[..12];
    }

    /// <summary>按包含关系匹配童声词典（含同义词）。</summary>
    public static LoomIdea ExtractKeys(string? text)
    {
        LoomIdea g = new();
        if (string.IsNullOrWhiteSpace(text)) return g;
        foreach (var (dim, di) in StoryLoomCatalog.Lex)
        {
            // Only one word is kept per dimension, and the earliest dictionary entry wins. The
            // guard is there in case the same dimension appears twice in Lex.
            if (g.Has(dim)) continue; // 一维只收一个：词典里靠前的赢
            foreach (var (word, _) in di)
            {
                // Matching is substring and ordinal, so a word counts if it appears anywhere
                // inside the text.
                bool hit = text.Contains(word, StringComparison.Ordinal)
                    || (StoryLoomCatalog.Synonyms.TryGetValue(word, out var syn)
                        && syn.Any(s => text.Contains(s, StringComparison.Ordinal)));
                if (hit) { g.Set(dim, word); break; }
            }
        }
        return g;
    }

    /// <summary>孩子没说齐的维度用默认贴合值补齐（默认值不计入孩子原话）。</summary>
    public static LoomIdea Rectify(LoomIdea g)
    {
        // Requested is rebuilt before any defaults are filled in. Moving the ??= lines above this
        // loop would count defaults as the child's words and inflate KeywordCount.
        g.Requested.Clear();
        foreach (var (d, _) in StoryLoomCatalog.Lex)
            if (g.Has(d)) g.Requested.Add(d);

        g.Role ??= Pick(StoryLoomCatalog.Roles);
        // Order matters. Scene reads the final Role and Weather reads the final Scene, so a
        // default role of 小鲸鱼 leads to 海边 and then to 月亮很圆.
        g.Scene ??= g.Role == "小鲸鱼" ? "海边" : "森林";
        g.Weather ??= g.Scene == "雪地上" ? "飘着雪花" : "月亮很圆";
        g.Creature ??= "打哈欠的云猫咪";
        g.Item ??= "小小毛毯";
        return g;
    }

    /// <summary>
    /// Unknown or missing weather maps to 星夜.
    /// </summary>
    public static string MoodOf(LoomIdea g) => g.Weather switch
    {
        "下着细雨" => "雨夜",
        "飘着雪花" => "雪夜",
        "刮着晚风" => "风之夜晚",
        "月亮很圆" => "月圆之夜",
        "空气甜甜的" => "甜梦之夜",
        _ => "星夜",
    };

    private static readonly string[] SkyLines =
        ["细雨轻轻落下", "雪花慢慢飘落", "晚风轻轻吹过", "一轮圆月挂在天上", "空气里有淡淡的花香"];

    private static readonly string[] SkyKeys =
        ["下着细雨", "飘着雪花", "刮着晚风", "月亮很圆", "空气甜甜的"];

    /// <summary>
    /// 每件物品的「使用说明」：物品的本职用途，不是道具列表。
    /// 用户反馈：孩子说「面包」，故事里主角不该往面包上披、数星星。
    /// 这里写清楚物品本来能干什么，主角拿它来做了什么。
    /// </summary>
    private static readonly Dictionary<string, string> ItemUses = new()
    {
        ["小灯笼"] = "{R}把小灯笼放在身旁，暖光照清了眼前的一小块地方。",
        ["会发光的珍珠"] = "{R}把会发光的珍珠放在身旁，柔光让周围清楚了些。",
        ["软软的围巾"] = "{R}围好软软的围巾，身上暖和了，心里也安定了一点。",
        ["小小毛毯"] = "{R}盖好小小毛毯，舒服地坐下来。",
        ["一罐蜂蜜"] = "{R}把一罐蜂蜜放回架子，准备明早用来做早餐。",
        ["热牛奶"] = "{R}慢慢喝完热牛奶，把杯子放稳，身体暖了起来。",
        ["小饼干"] = "{R}把小饼干收进盒子，留作明天的点心。",
        ["一颗糖果"] = "{R}把一颗糖果放进糖果盒，准备明天再吃。",
    };

    private static readonly Random Rng = new();

    /// <summary>不联网时的保底故事：仍按四段结构写，逻辑成立。</summary>
    public static LoomStory BuildTemplate(LoomIdea g)
    {
        string role = g.Role ?? "小兔子", scene = g.Scene ?? "森林", item = g.Item ?? "小小毛毯";
        string creature = g.Creature ?? "打哈欠的云猫咪", mood = MoodOf(g);
        // Items without an entry in ItemUses get a neutral placement sentence, so any item the
        // model or dictionary returns still yields a valid paragraph.
        string use = ItemUses.TryGetValue(item, out string? u) ? u.Replace("{R}", role) : $"{role}把{item}安放在身边。";

        // The lost-boat plot takes precedence over the fear plot when both apply.
        bool lost = creature == "迷路的小纸船";
        bool fear = g.Emotion == "怕黑";
        string title;

        string opener = $"{role}在{scene}有个安静的休息角落。今晚，{SkyOf(g.Weather)}。";
        List<string> paras, outline;

        if (lost)
        {
            // 纸船是漂泊之物，丢了「家在哪」是它的固有困扰——故事从这里生长。
            title = $"{role}给小纸船指路";
            paras = new()
            {
                opener + $"{role}正准备休息，看见迷路的小纸船停在一小片浅水里。纸船说：「我记得家在一座小桥旁，可找不到方向了。」",
                // 主角不是把纸船「轻轻放走」，而是留在岸边，陪它找到线索。
                $"{role}没有让纸船随意漂走，而是留在岸边，陪它找那座桥。{use}它们约好，先看清附近有什么，再慢慢找。",
                $"沿着浅水望过去，{role}发现不远处正有一座小桥，桥旁系着和纸船一样颜色的丝带。纸船认出了丝带，顺着缓缓的水流漂到桥旁，停进了自己的小船坞。",
                $"「找到家啦，谢谢你陪我看清方向！」纸船轻轻摇了摇。{role}回到原来的休息角落，想到纸船已经安稳停好，也安心闭上了眼睛。",
            };
            outline = new() { "纸船找不到桥旁的家", "主角陪纸船留在浅水边寻找线索", "发现小桥和丝带，纸船认出家", "纸船归家，主角回到休息处安心入睡" };
        }
        else if (fear)
        {
            title = $"{role}认出了夜里的影子";
            paras = new()
            {
                // 第 1 步（想睡觉 → 小困扰）
                opener + $"{role}却还不敢闭眼：休息角落旁有团晃动的黑影，它不知道那是什么。",

                // 第 2 步（小困扰 → 求助）
                $"{creature}听见了它的小声询问，便陪在旁边。{use}{role}没有急着躲开，而是请伙伴陪自己仔细看一看影子。",

                // 第 3 步（求助 → 转折 → 办法）
                $"它们看见，树枝一动，那团影子也跟着动；树枝停下，影子也停下。{role}轻轻笑了：「原来是树枝的影子呀。」刚才不认识的黑影，现在有了熟悉的名字。",

                // 第 4 步（办法 → 安心入睡）
                $"认出影子以后，{role}不再一直盯着它。{creature}在旁边轻声说了晚安，{role}慢慢放松下来，在熟悉的夜色里睡着了。",
            };
            outline = new() { "主角因不认识晃动的影子而怕黑", "伙伴陪伴，主角决定观察", "主角发现影子与树枝同步，认出来源", "困扰解除，主角在原处安心入睡" };
        }
        else
        {
            title = $"{role}和{creature}的晚安约定";
            string sound = string.IsNullOrEmpty(g.Sound) ? "它想听一句轻轻的晚安，又怕打扰别人。" : $"它轻轻模仿孩子说的「{g.Sound}」，想把这个声音编进晚安的小节拍。";
            string head = g.Emotion == "抱抱" ? "想要一个温暖的拥抱，却不好意思开口。" : "已经有些困了，却还想等伙伴一起说晚安。";
            string tail = g.Emotion == "抱抱" ? role + "也说出了想要抱抱的心愿，伙伴温柔地回应了它。" : "说到最后一句时，它们都不再惦记着继续玩了。";
            paras = new()
            {
                // 小困扰 = 「晚安还没有说完」。这是有意图挑选的温和困扰。
                opener + $"{role}{head}",
                $"{creature}来到休息角落旁，也打了一个小哈欠。{sound}{role}小声邀请：「我们就在这里，一起说晚安吧。」{use}",
                $"{role}和伙伴约好，每说一句晚安，就把声音放轻一点。第一句送给今天见过的朋友，第二句送给彼此，最后一句送给自己。{tail}",
                $"说完约好的晚安，{creature}在旁边安静休息。{role}也在自己的角落闭上眼睛：伙伴就在身边，今天的心愿已经完成，可以放心睡觉了。",
            };
            outline = new() { $"主角想等伙伴一起道晚安", $"伙伴到来，主角发出邀请", $"一起完成声音渐轻的晚安约定", "心愿完成，彼此在原处安心休息" };
        }
        return new LoomStory
        {
            Title = title, Mood = (string.IsNullOrEmpty(g.Emotion) ? mood : g.Emotion + " · " + mood),
            Paragraphs = paras, Outline = outline, IsAi = false, KeywordCount = g.Requested.Count
        };
    }

    private static string SkyOf(string? weather)
    {
        if (weather is null) return "夜色安静又温柔";
        // SkyKeys and SkyLines are parallel arrays. The index of a key picks its line, so both
        // must keep the same order and length.
        int i = Array.IndexOf(SkyKeys, weather);
        return i >= 0 ? SkyLines[i] : "夜色安静又温柔";
    }

    /// <summary>
    /// 送给模型的消息：只送孩子实际提到的维度（用中文名），再附上孩子原话和心愿主题。
    /// </summary>
    public static List<(string role, string content)> BuildAiMessages(LoomIdea g, string? wish)
    {
        // 只收录孩子实际提到的维度；维度的内部键不出现在消息里。
        var dims = new (string Key, string Label)[]
        {
            ("role", "主角"), ("scene", "场景"), ("weather", "天气"), ("sound", "声音"),
            ("creature", "神奇伙伴"), ("item", "重要物品"), ("emotion", "心情"),
        };
        // Each line is "- label：value" under the Chinese label, so internal keys never reach the
        // model.
        var named = new List<string>();
        foreach (var (key, label) in dims)
        {
            if (!g.Has(key)) continue;
            // An empty Requested set means nothing was recorded, so every filled dimension is
            // sent. Once Rectify has run, only what the child actually said is sent, and the
            // defaults stay out of the prompt.
            if (g.Requested.Count > 0 && !g.Requested.Contains(key)) continue;
            named.Add($"- {label}：{g.Get(key)}");
        }

        string system = new System.Text.StringBuilder()
            .AppendLine("你是一位给 3-8 岁儿童写中文睡前故事的作家。你写的故事必须『逻辑通顺』：")
            .AppendLine("1. 主角明确、愿望明确，每一段都由上一段的因果自然引出（因为…所以…），不许跳步、不许前后矛盾；")
            .AppendLine("2. 结构固定四步：①主角想睡觉却被一个小困扰或小愿望牵住 → ②出现一个小小的转折或求助 → ③用温柔的办法解决（主角要主动参与） → ④安心入睡；")
            .AppendLine("3. 语言简单、温柔、口语化，句子短，多用拟声词和具体画面；")
            .AppendLine("4. 不许说教、不许吓人、不许出现危险或悲伤结局；")
            .AppendLine("5. 全文 4 段，每段 2-4 句；围绕同一个小困扰展开，结尾明确解决开头的问题；")
            .AppendLine("6. 孩子原话里的角色、动作、目标优先于补充元素，不得把孩子要求的具体事件改成只提一下主题；")
            .AppendLine("7. 物品按真实用途使用：食物不能当衣物，不能靠数星星突然找到路。声音要交代来源，地点变化要交代过程；")
            .AppendLine("8. 正文与 outline 逐段对应。写完自查人物、物品、地点和因果，修正后再输出；")
            .Append("只输出一个 JSON 对象，不要任何多余文字或代码块。")
            .ToString();

        var user = new System.Text.StringBuilder()
            .AppendLine("请根据今晚的灵感创作一个睡前故事。")
            .AppendLine()
            .AppendLine("必须自然用到的元素：")
            .AppendLine(named.Count > 0 ? string.Join("\n", named) : "（可自由发挥）");

        // The raw wish is quoted verbatim so the model can honour details the dictionary did not
        // capture.
        if (!string.IsNullOrWhiteSpace(wish))
            user.AppendLine().AppendLine($"孩子说：「{wish}」");

        // 主题单独作一段：孩子原话里即使提到了「公园」，抽词典也未必能唤出「秋千」「沙坑」——
        // 把主题显式告诉模型，才能写出真正关于它的故事。
        if (!string.IsNullOrWhiteSpace(g.Topic))
            user.AppendLine().AppendLine($"孩子的心愿主题：「{g.Topic}」，故事要围绕它展开。");

        user.AppendLine()
            .AppendLine("先在 outline 里写出四步逻辑链（每步一句，说明『谁因为什么做了什么，导致什么』），再据此写正文。")
            .AppendLine("严格只输出如下 JSON：")
            .Append("{\"outline\":[\"第1步\",\"第2步\",\"第3步\",\"第4步\"],\"title\":\"故事标题\",\"mood\":\"氛围2-4字\",\"paras\":[\"第1段\",\"第2段\",\"第3段\",\"第4段\"]}");

        // Returned as (role, content) pairs in system-then-user order for a chat-style model call.
        return new() { ("system", system), ("user", user.ToString()) };
    }

    public static LoomStory? ParseAiJson(string? raw)
    {
        string t = (raw ?? "").Trim().TrimStart('\uFEFF');
        // A reply wrapped in a fenced code block loses its first line (the fence plus any language
        // tag) and a trailing fence. If there is no newline after the opening fence, nothing is
        // cut here and the slicing below has to recover the object.
        if (t.StartsWith("```", StringComparison.Ordinal)) { int nl = t.IndexOf('\n'); if (nl > 0) t = t[(nl + 1)..]; if (t.EndsWith("```", StringComparison.Ordinal)) t = t[..^3]; t = t.Trim(); }
        int a = t.IndexOf('{'), b = t.LastIndexOf('}');
        // Keeps only the text from the first '{' to the last '}', so chatter before or after the
        // object is dropped. If no such pair exists, the text goes to the parser unchanged and the
        // parse throws.
        if (a >= 0 && b > a) t = t.Substring(a, b + 1 - a);
        using JsonDocument doc = JsonDocument.Parse(t);
        JsonElement root = doc.RootElement;
        var paras = new List<string>();
        if (root.TryGetProperty("paras", out JsonElement arr) && arr.ValueKind == JsonValueKind.Array)
            foreach (JsonElement p in arr.EnumerateArray()) paras.Add(p.GetString()?.Trim() ?? "");
        var outline = new List<string>();
        if (root.TryGetProperty("outline", out JsonElement outl) && outl.ValueKind == JsonValueKind.Array)
            foreach (JsonElement o in outl.EnumerateArray()) outline.Add(o.GetString()?.Trim() ?? "");
        string title = root.TryGetProperty("title", out JsonElement ti) ? (ti.GetString() ?? "").Trim() : "";
        string mood = root.TryGetProperty("mood", out JsonElement mo) ? (mo.GetString() ?? "").Trim() : "";
        // Anything but exactly four paragraphs of 15 to 600 characters each throws rather than
        // returning null. A missing or non-array "paras" therefore also fails here as zero
        // paragraphs.
        if (paras.Count != 4 || paras.Any(p => p.Length < 15 || p.Length > 600))
            throw new InvalidOperationException("故事需要四个完整且适合朗读的段落");
        if (outline.Count != 4 || outline.Any(string.IsNullOrWhiteSpace))
            throw new InvalidOperationException("故事缺少完整的四步情节");
        if (string.IsNullOrWhiteSpace(title)) throw new InvalidOperationException("故事标题格式不正确");
        // Title is capped at 60 characters and mood at 30. An empty mood falls back to 星夜, the
        // same default MoodOf uses.
        return new LoomStory { Title = title.Length > 60 ? title[..60] : title, Mood = string.IsNullOrWhiteSpace(mood) ? "星夜" : (mood.Length > 30 ? mood[..30] : mood), Paragraphs = paras, Outline = outline, IsAi = true };
    }
}
