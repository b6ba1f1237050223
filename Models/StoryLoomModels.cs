namespace KidsSafeDesktop.Models;

public sealed class LoomIdea
{
    public string? Role { get; set; }
    public string? Scene { get; set; }
    public string? Item { get; set; }
    public string? Weather { get; set; }
    public string? Sound { get; set; }
    public string? Creature { get; set; }
    public string? Emotion { get; set; }
    public string? Topic { get; set; }
    public string? Wish { get; set; }
    /// <summary>
    /// Read-only reference: callers add to or clear this list in place, and it is never replaced.
    /// </summary>
    public List<string> Requested { get; } = new();

    /// <summary>
    /// Only the seven lexicon groups are recognised; any other key, including "topic" or "wish",
    /// yields false, and the check treats an empty string the same as null.
    /// </summary>
    public bool Has(string key) => key switch
    {
        "role" => !string.IsNullOrEmpty(Role),
        "scene" => !string.IsNullOrEmpty(Scene),
        "item" => !string.IsNullOrEmpty(Item),
        "weather" => !string.IsNullOrEmpty(Weather),
        "sound" => !string.IsNullOrEmpty(Sound),
        "creature" => !string.IsNullOrEmpty(Creature),
        "emotion" => !string.IsNullOrEmpty(Emotion),
        _ => false
    };

    /// <summary>
    /// Unknown keys return null rather than throwing, so callers cannot tell an unknown key from an
    /// unset slot.
    /// </summary>
    public string? Get(string key) => key switch
    {
        "role" => Role,
        "scene" => Scene,
        "item" => Item,
        "weather" => Weather,
        "sound" => Sound,
        "creature" => Creature,
        "emotion" => Emotion,
        _ => null
    };

    /// <summary>
    /// Unknown keys are ignored silently; Topic, Wish and Requested cannot be set through this
    /// method.
    /// </summary>
    public void Set(string key, string? value)
    {
        switch (key)
        {
            case "role": Role = value; break;
            case "scene": Scene = value; break;
            case "item": Item = value; break;
            case "weather": Weather = value; break;
            case "sound": Sound = value; break;
            case "creature": Creature = value; break;
            case "emotion": Emotion = value; break;
        }
    }
}

public sealed class LoomStory
{
    public string Title { get; set; } = "";
    /// <summary>
    /// Default mood; the Emoji rule on saved stories maps it to the moon icon because it contains
    /// neither the rain nor the snow character.
    /// </summary>
    public string Mood { get; set; } = "星夜";
    public List<string> Paragraphs { get; set; } = new();
    public List<string> Outline { get; set; } = new();
    public bool IsAi { get; set; }
    public int KeywordCount { get; set; }

    /// <summary>
    /// Paragraphs are joined with a single newline, which is what the saved-story preview and
    /// paragraph count split on.
    /// </summary>
    public string FullText => string.Join("\n", Paragraphs);

    /// <summary>
    /// A story counts as valid only with exactly four paragraphs of at least 15 UTF-16 chars each
    /// and a four-entry outline; three or five paragraphs fail.
    /// </summary>
    public bool IsValid => Paragraphs.Count == 4
        && Paragraphs.All(p => p.Length >= 15)
        && Outline.Count == 4;
}

public sealed class LoomSavedStory
{
    public string Title { get; set; } = "";
    public string Mood { get; set; } = "";
    public string Text { get; set; } = "";
    public string TimeText { get; set; } = "";
    public DateTime CreatedAt { get; set; } = DateTime.Now;

    /// <summary>
    /// First line only; an empty Text gives one empty element, so the preview is "" rather than
    /// null.
    /// </summary>
    public string Preview => Text.Split('\n').FirstOrDefault() ?? "";
    /// <summary>
    /// Rain is checked before snow, so a mood containing both characters shows the rain icon.
    /// </summary>
    public string Emoji => Mood.Contains('雨') ? "🌧️" : Mood.Contains('雪') ? "🌨️" : "🌙";
    /// <summary>
    /// Splitting never returns zero parts, so an empty Text still reports one paragraph; a trailing
    /// newline adds an extra empty paragraph to the count.
    /// </summary>
    public string LineCountText => $"{Text.Split('\n').Length} 段";
}

public sealed class LoomRecord
{
    public string TimeText { get; set; } = "";
    public string Who { get; set; } = "";
    public string Text { get; set; } = "";
    public string Accent { get; set; } = "#7B6BFF";
    public DateTime At { get; set; } = DateTime.Now;
}

/// <summary>讲故事名册 + 语汇表</summary>
public static class StoryLoomCatalog
{
    public const string WelcomeLine =
        "你好呀，我是灵感火花。今晚想听什么故事？说一句小心愿，或点几个小元素，我们就开始～";

    public const string InputPlaceholder = "小兔子、下雨了、想睡觉…";

    /// <summary>
    /// Keys must be unique, because Agent returns the first match.
    /// </summary>
    public static readonly LoomAgent[] Agents =
    {
        new() { Key = "spark", Name = "灵感火花", Emoji = "💡", Accent = "#FF9F40" },
        new() { Key = "scene", Name = "场景星球", Emoji = "🌌", Accent = "#7B6BFF" },
        new() { Key = "guide", Name = "创作向导", Emoji = "🧭", Accent = "#4DC4E1" },
        new() { Key = "polish", Name = "精修精灵", Emoji = "✨", Accent = "#FF6B9D" },
        new() { Key = "talent", Name = "天赋瞭望", Emoji = "🔭", Accent = "#FFD60A" },
    };

    /// <summary>
    /// Each Group must be one of the keys LoomIdea.Set understands, or choosing the chip has no
    /// effect.
    /// </summary>
    public static readonly LoomChip[] Chips =
    {
        new() { Group = "role", Emoji = "🐰", Text = "小兔子" },
        new() { Group = "role", Emoji = "🦊", Text = "小狐狸" },
        new() { Group = "role", Emoji = "🐼", Text = "小熊猫" },
        new() { Group = "role", Emoji = "🐶", Text = "小狗" },
        new() { Group = "scene", Emoji = "🌙", Text = "月亮湾" },
        new() { Group = "scene", Emoji = "🌳", Text = "森林" },
        new() { Group = "scene", Emoji = "❄️", Text = "雪地上" },
        new() { Group = "weather", Emoji = "🌧️", Text = "下着细雨" },
        new() { Group = "weather", Emoji = "🌕", Text = "月亮很圆" },
        new() { Group = "item", Emoji = "🍯", Text = "蜂蜜" },
        new() { Group = "item", Emoji = "🧣", Text = "围巾" },
        new() { Group = "creature", Emoji = "🧚", Text = "萤火虫" },
        new() { Group = "creature", Emoji = "⛵", Text = "小纸船" },
        new() { Group = "sound", Emoji = "🔔", Text = "叮铃叮铃" },
        new() { Group = "emotion", Emoji = "😴", Text = "想睡觉" },
        new() { Group = "emotion", Emoji = "🌙", Text = "晚安" },
    };

    public static readonly (string Value, string Emoji)[] Roles =
    {
        ("小兔子", "🐰"), ("小刺猬", "🦔"), ("小狐狸", "🦊"), ("小猫咪", "🐱"),
        ("小熊猫", "🐼"), ("小企鹅", "🐧"), ("小恐龙", "🦕"), ("小松鼠", "🐿️"),
        ("小鲸鱼", "🐳"), ("小狗", "🐶")
    };

    public static readonly (string Value, string Emoji)[] Scenes =
    {
        ("森林", "🌳"), ("云朵上", "☁️"), ("月亮湾", "🌙"), ("花园里", "🌸"),
        ("雪地上", "❄️"), ("海边", "🌊"), ("树洞里", "🕳️"), ("星星岛", "✨")
    };

    public static readonly (string Value, string Emoji)[] Items =
    {
        ("小灯笼", "🏮"), ("软软的围巾", "🧣"), ("一罐蜂蜜", "🍯"), ("热牛奶", "🥛"),
        ("小饼干", "🍪"), ("小小毛毯", "🧶"), ("一颗糖果", "🍬"), ("会发光的珍珠", "🔮")
    };

    public static readonly (string Value, string Emoji)[] Weathers =
    {
        ("下着细雨", "🌧️"), ("飘着雪花", "🌨️"), ("刮着晚风", "🌬️"), ("月亮很圆", "🌕"),
        ("空气甜甜的", "🍭")
    };

    public static readonly (string Value, string Emoji)[] Sounds =
    {
        ("咕噜咕噜", "🫧"), ("窸窸窣窣", "🍂"), ("叮铃叮铃", "🔔"), ("滴滴答答", "🕰️")
    };

    public static readonly (string Value, string Emoji)[] Creatures =
    {
        ("会发光的萤火虫", "🧚"), ("会说话的小星星", "⭐"), ("迷路的小纸船", "⛵"),
        ("打喷嚏的小花", "🌸"), ("打哈欠的云猫咪", "😺")
    };

    public static readonly (string Value, string Emoji)[] Emotions =
    {
        ("想睡觉", "😴"), ("晚安", "🌙"), ("好困", "🥱"), ("怕黑", "🌥️"), ("抱抱", "🤗")
    };

    /// <summary>
    /// Keys mirror the switch arms in LoomIdea, so adding a group here also needs matching cases in
    /// Has, Get and Set.
    /// </summary>
    public static readonly (string Key, (string Value, string Emoji)[] Values)[] Lex =
    {
        ("role", Roles), ("scene", Scenes), ("item", Items), ("weather", Weathers),
        ("sound", Sounds), ("creature", Creatures), ("emotion", Emotions)
    };

    /// <summary>
    /// Keys are canonical lexicon values and arrays are alternative spellings. Some short forms
    /// such as "雨", "风", "糖" or "星星" are substrings of other words, and "海边" lists itself. A caller
    /// that matches by containment must allow for overlaps like "雪" fitting both snow weather and
    /// the snow scene.
    /// </summary>
    public static readonly Dictionary<string, string[]> Synonyms = new()
    {
        ["下着细雨"] = new[] { "下雨", "下雨了", "雨天", "下雨天", "落雨", "下小雨", "雨" },
        ["飘着雪花"] = new[] { "下雪", "下雪了", "下雪天", "雪", "雪花", "雪夜" },
        ["刮着晚风"] = new[] { "刮风", "起风", "晚风", "风" },
        ["月亮很圆"] = new[] { "月圆", "月亮圆", "圆月" },
        ["空气甜甜的"] = new[] { "空气甜", "甜空气" },
        ["想睡觉"] = new[] { "想睡", "想睡觉了", "困了", "要睡觉", "想睡啦" },
        ["晚安"] = new[] { "晚安呀", "道晚安" },
        ["好困"] = new[] { "困", "犯困", "打哈欠" },
        ["怕黑"] = new[] { "天黑怕", "很黑", "黑黑的" },
        ["抱抱"] = new[] { "抱一抱", "抱抱我", "抱" },
        ["一罐蜂蜜"] = new[] { "蜂蜜", "吃蜂蜜" },
        ["热牛奶"] = new[] { "牛奶", "喝牛奶", "奶" },
        ["小饼干"] = new[] { "饼干", "吃饼干" },
        ["一颗糖果"] = new[] { "糖果", "糖", "吃糖" },
        ["会发光的珍珠"] = new[] { "珍珠", "发光珍珠" },
        ["小灯笼"] = new[] { "灯笼", "提灯笼" },
        ["软软的围巾"] = new[] { "围巾", "围脖" },
        ["小小毛毯"] = new[] { "毛毯", "毯子" },
        ["小兔子"] = new[] { "小兔", "兔兔", "兔子" },
        ["小刺猬"] = new[] { "刺猬" },
        ["小狐狸"] = new[] { "狐狸", "小狐" },
        ["小猫咪"] = new[] { "小猫", "猫猫", "猫咪", "喵喵" },
        ["小熊猫"] = new[] { "熊猫" },
        ["小企鹅"] = new[] { "企鹅" },
        ["小恐龙"] = new[] { "恐龙", "恐龙宝宝" },
        ["小松鼠"] = new[] { "松鼠" },
        ["小鲸鱼"] = new[] { "鲸鱼", "小鲸" },
        ["小狗"] = new[] { "狗狗", "狗" },
        ["森林"] = new[] { "树林", "大树", "林中" },
        ["云朵上"] = new[] { "云朵", "云上", "白云上" },
        ["花园里"] = new[] { "花园", "花丛", "小花" },
        ["雪地上"] = new[] { "雪地", "雪堆" },
        ["海边"] = new[] { "大海", "海边" },
        ["树洞里"] = new[] { "树洞", "洞里" },
        ["星星岛"] = new[] { "星星", "星河" },
        ["会发光的萤火虫"] = new[] { "萤火虫", "火虫" },
        ["会说话的小星星"] = new[] { "小星星", "唱歌的星星" },
        ["迷路的小纸船"] = new[] { "纸船", "小船" },
        ["打喷嚏的小花"] = new[] { "打喷嚏的花" },
        ["打哈欠的云猫咪"] = new[] { "云猫咪", "云猫" },
        ["咕噜咕噜"] = new[] { "咕噜", "咕咕" },
        ["窸窸窣窣"] = new[] { "窸窣", "沙沙" },
        ["叮铃叮铃"] = new[] { "叮铃", "铃铃", "铃声" },
        ["滴滴答答"] = new[] { "滴答", "滴水声" },
    };

    /// <summary>
    /// The "emotion" key here is a talent dimension and is separate from the "emotion" lexicon
    /// group.
    /// </summary>
    public static readonly LoomDimension[] Dimensions =
    {
        new() { Key = "imagination", Name = "想象力", Emoji = "🌈", Accent = "#FF9F40" },
        new() { Key = "vocab", Name = "词汇丰富", Emoji = "📚", Accent = "#4DC4E1" },
        new() { Key = "expression", Name = "表达力", Emoji = "🗣️", Accent = "#FF6B9D" },
        new() { Key = "narrative", Name = "叙事结构", Emoji = "🧩", Accent = "#7B6BFF" },
        new() { Key = "emotion", Name = "情感感知", Emoji = "💗", Accent = "#34C759" },
        new() { Key = "focus", Name = "专注坚持", Emoji = "🎯", Accent = "#FFD60A" },
    };

    public static readonly LoomTalentCard[] Talents =
    {
        new()
        {
            Icon = "📖", Name = "故事演说型", Accent = "#4DC4E1",
            Desc = "表达连贯、乐意主动讲，适合朗读、戏剧方向。",
            Badges = new[] { "主动表达", "情节连贯" },
        },
        new()
        {
            Icon = "🎨", Name = "意象联想型", Accent = "#FF9F40",
            Desc = "用词灵动、善用比喻与角色，想象力维度领先。",
            Badges = new[] { "比喻丰富", "意象鲜活" },
        },
        new()
        {
            Icon = "🧩", Name = "结构主模型", Accent = "#7B6BFF",
            Desc = "叙事有因果、懂铺垫与收尾，逻辑组织出众。",
            Badges = new[] { "因果清晰", "收尾完整" },
        },
        new()
        {
            Icon = "🌱", Name = "情感共情型", Accent = "#FF6B9D",
            Desc = "在意角色感受、爱用亲切词，共情能力强。",
            Badges = new[] { "用词温暖", "感受入微" },
        },
    };

    /// <summary>
    /// Throws InvalidOperationException when no agent has the key.
    /// </summary>
    public static LoomAgent Agent(string key) => Agents.First(a => a.Key == key);
}
