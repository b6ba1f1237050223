/*
 * Holds the fixed text content for the parents' mental-health page as static read-only lists:
 * ground rules, practices to follow, practices to avoid, phrase replacements, warning signs and
 * hotlines. Each list is created once by its property initializer and exposed as IReadOnlyList, so
 * every access returns the same instance and callers cannot add or remove entries through that
 * interface. Entries enumerate in the order they are written here. Nothing is loaded at run time;
 * changing content means editing these initializers.
 */
using System.Collections.Generic;

namespace KidsSafeDesktop.Models;

/// <summary>
/// 「家长心理」页用到的本地资料。
/// 全部是可公开验证的养育 / 特殊教育 / 家长心理健康知识，不包含任何“AI 代诊”“偏方治疗”类内容。
/// </summary>
public static class ParentMentalHealthData
{
    /// <summary>
    /// Plain strings with no emoji, title or reason attached, unlike the other lists; four rules in
    /// all.
    /// </summary>
    public static IReadOnlyList<string> GroundRules { get; } = new List<string>
    {
        "孩子的困难是「发展上的差异」，不是家长教育失败的证据。把原因归到「我不够好」，只会让你更没力气带他。",
        "家长的情绪是孩子情绪的第一环境。你稳住，他才学得会稳住——这在发展心理学里叫「共同调节」。",
        "训练有效的前提是孩子愿意配合。任何以恐惧、羞辱、剥夺为代价的「听话」，都在透支以后的配合。",
        "允许自己做不到。你不需要成为治疗师，你需要成为那个稳定、可预期、不会消失的人。",
    };

    /// <summary>
    /// Ten entries, each pairing an Emoji and a short Title with a concrete Detail example and a
    /// Why explaining the reason, so a consumer can show the action first and the reasoning on
    /// demand.
    /// </summary>
    public static IReadOnlyList<ParentDoTip> DoTips { get; } = new List<ParentDoTip>
    {
        new()
        {
            Emoji = "🫧",
            Title = "先照顾自己的情绪，再处理孩子的事",
            Detail = "感觉自己要爆发时，先说一句「妈妈现在有点生气，我去喝口水，两分钟后再跟你说」，然后真的离开两分钟。",
            Why = "孩子调节情绪的能力最初是「借」大人的。你在他面前示范「情绪上来—暂停—回来处理」，比任何说教都有效。"
        },
        new()
        {
            Emoji = "🎯",
            Title = "表扬要具体到动作，不要只说「真棒」",
            Detail = "把「你真棒」换成「你自己把鞋带系好了」「刚才你等了弟弟三分钟没抢」。",
            Why = "笼统的表扬孩子无法复制，具体的描述让他知道「哪件事做对了」，也更容易重复。"
        },
        new()
        {
            Emoji = "🗓\uFE0F",
            Title = "让每天的顺序可预期",
            Detail = "起床—吃饭—训练—玩—睡觉，尽量固定；变化提前说：「今天下午先去医院，回来再玩积木」。",
            Why = "可预期的流程能显著降低特殊儿童的焦虑与对抗行为，这是结构化教学（TEACCH）最核心的一条。"
        },
        new()
        {
            Emoji = "🎛\uFE0F",
            Title = "每天给他几个「我说了算」的小选择",
            Detail = "「穿蓝的还是黄的」「先画画还是先拼图」——只给两个都能接受的选项。",
            Why = "掌控感是对抗「习得性无助」的直接解药。长期被安排一切的孩子，会放弃尝试。"
        },
        new()
        {
            Emoji = "🫂",
            Title = "每天留 10 分钟「不训练、不纠正」的陪伴",
            Detail = "这 10 分钟里不教、不纠正、不提问，他玩什么你跟着玩什么，只描述：「你在搭一个很高的塔」。",
            Why = "亲子关系是训练的「地基」。如果每次互动都是任务，孩子会把你也当成压力源。"
        },
        new()
        {
            Emoji = "🏷\uFE0F",
            Title = "教他说出情绪的名字",
            Detail = "「你现在很生气，因为积木倒了」——先帮他说，慢慢让他自己说。",
            Why = "把情绪说出来（情绪命名）能降低情绪的强度，这是被反复验证的现象；词汇越少的孩子越容易用行为表达。"
        },
        new()
        {
            Emoji = "📏",
            Title = "规则说清楚，并且每次都一样",
            Detail = "「吃完饭才能看动画」——今天这样，明天也这样，爸爸妈妈都说一样的话。",
            Why = "对特殊儿童来说，不一致的规则比严格的规则更让人焦虑：他无法预测结果，就会不断试探。"
        },
        new()
        {
            Emoji = "🤝",
            Title = "和老师、康复师用同一套目标",
            Detail = "每月问一次：「这个月我们在家练什么？你们在机构练什么？」尽量对齐，不要三套要求同时压给孩子。",
            Why = "要求互相打架时，孩子学不会，家长也会觉得「怎么都没用」，最后放弃的是最需要坚持的那一方。"
        },
        new()
        {
            Emoji = "📒",
            Title = "记录小进步，而不是记录差距",
            Detail = "每周写一条「这周他做到了什么」，哪怕只是「主动看了我一眼」。",
            Why = "家长的注意力在哪里，孩子就长在哪里。长期只盯差距，会同时摧毁两个人的信心。"
        },
        new()
        {
            Emoji = "☎\uFE0F",
            Title = "给自己找支持，别一个人扛",
            Detail = "家长互助群、心理咨询、哪怕是每周一次和朋友通电话。",
            Why = "研究一致提示：家长的抑郁与高压状态会削弱干预效果。照顾好自己的心理状态，本身就是干预的一部分。"
        }
    };

    /// <summary>
    /// Twelve entries that all use the same 🚫 emoji, so they are told apart only by their text;
    /// each names a harmful habit (Bad), the reason it harms (Why), and a replacement (Better).
    /// </summary>
    public static IReadOnlyList<ParentAvoidTip> AvoidTips { get; } = new List<ParentAvoidTip>
    {
        new()
        {
            // Field order here is Bad, Why, Better, whereas DoTips uses Title, Detail, Why; the
            // object initializer makes the order irrelevant to the values set.
            Emoji = "🚫",
            Bad = "用「笨」「懒」「没出息」这类词评价孩子",
            Why = "这类话把困难归因成「能力不行」，孩子会形成「反正我怎么努力都没用」的判断——这就是习得性无助，一旦形成很难扭转。",
            Better = "只描述行为、不评价人：「这一步卡住了，我们把它拆成两小步试试。」"
        },
        new()
        {
            Emoji = "🚫",
            Bad = "拿孩子和兄弟姐妹、别人家孩子比较",
            Why = "比较不会激发动力，只会同时制造自卑和手足敌意。特殊儿童往往已经在大量比较中长大。",
            Better = "和他自己的过去比：「上个月你要我提醒三次，这周只提醒了一次。」"
        },
        new()
        {
            Emoji = "🚫",
            Bad = "当着孩子的面讨论他的问题（「他就是不行」「这孩子没救了」）",
            Why = "孩子听得懂，哪怕他不太会说话。大人给的标签会被他内化成自我认知，而且这种伤害往往持续很多年。",
            Better = "关于评估和困难的讨论，等孩子睡了再谈；需要当面说的，用他能听懂的方式说：「你学说话比别人慢一点，但你在努力。」"
        },
        new()
        {
            Emoji = "🚫",
            Bad = "用惩罚、威胁、剥夺训练任务来逼孩子配合",
            Why = "恐惧能换来短期服从，但会摧毁内在动机。孩子一旦把训练和痛苦绑定，后面的抗拒会越来越强。",
            Better = "把任务切小到「一定能完成」，完成后立刻给具体肯定；不想做时先降难度，而不是加压力。"
        },
        new()
        {
            Emoji = "🚫",
            Bad = "说「你再这样我就不要你了」",
            Why = "对依恋关系来说这是最重的一句威胁。它攻击的是孩子最基本的安全感，而安全感正是他敢探索、敢尝试的前提。",
            Better = "分开「行为」和「关系」：「我不喜欢你把饭倒在地上，但我一直爱你。」"
        },
        new()
        {
            Emoji = "🚫",
            Bad = "什么都替他做（穿鞋、吃饭、说话都代劳）",
            Why = "过度保护会剥夺练习机会，孩子会得出「我做不到，只能靠别人」的结论，这是另一种习得性无助。",
            Better = "留「够得着」的那一步给他：你系好鞋带留最后一个环，让他拉。"
        },
        new()
        {
            Emoji = "🚫",
            Bad = "把康复训练排满一整天，周末也不休息",
            Why = "特殊儿童的疲劳阈值往往更低。过量训练带来的是情绪崩溃、睡眠问题和抗拒，效率反而下降。",
            Better = "短时高频：一次 5～10 分钟、每天 1～2 次，中间必须有自由玩的时间。"
        },
        new()
        {
            Emoji = "🚫",
            Bad = "孩子情绪爆发时讲道理、逼他认错",
            Why = "情绪高峰时大脑负责理性的部分基本「离线」，这时候讲道理他听不进去，只会冲突升级。",
            Better = "先降温：少说话、蹲下来、给空间或拥抱（看孩子接受哪种）；等平静后，再用两句话复盘。"
        },
        new()
        {
            Emoji = "🚫",
            Bad = "相信「包治」「根治」「排毒」「停掉医生开的药」这类偏方",
            Why = "特殊儿童领域是伪科学重灾区。最直接的代价不是钱，而是错过真正有效的干预窗口，甚至造成身体伤害。",
            Better = "任何声称「短期根治」「见效快」「不用评估」的方案都先别信；有疑问就问给孩子做评估的医生。"
        },
        new()
        {
            Emoji = "🚫",
            Bad = "强迫对视、强迫打招呼、强迫「像正常孩子那样」社交",
            Why = "强迫会直接推高社交焦虑。对孤独症谱系孩子，回避对视有时是调节感官负荷的方式，不是「不礼貌」。",
            Better = "教替代方式：不看眼睛也可以，可以看对方肩膀、可以点头、可以挥手；目标定为「能表达回应」，而不是「标准动作」。"
        },
        new()
        {
            Emoji = "🚫",
            Bad = "把自己的情绪倒给孩子（「都是为了你，我才这么苦」）",
            Why = "这在心理学上叫「亲职化」：孩子被迫承担大人的情绪，容易发展出过度自责和讨好型人格。",
            Better = "情绪找大人说：伴侣、朋友、咨询师。对孩子只说结论：「这是大人要处理的事，不是你的错。」"
        },
        new()
        {
            Emoji = "🚫",
            Bad = "因为「亏欠」而放弃所有规则",
            Why = "补偿式溺爱换来的是短暂的心安，长期却让孩子缺少边界。边界不是限制，是安全感的来源。",
            Better = "心疼可以有，规则照旧：可以多抱一会儿、多陪一会儿，但「饭前不吃零食」这条不松。"
        }
    };

    /// <summary>
    /// Eight one-line swaps, each giving a hurtful phrase (Bad), the suggested wording (Good) and a
    /// one-sentence Why; all three fields are set on every entry.
    /// </summary>
    public static IReadOnlyList<PhraseSwap> Phrases { get; } = new List<PhraseSwap>
    {
        new() { Bad = "你怎么这么笨！", Good = "这一步有点难，我们拆开来做。", Why = "把「人不行」换成「事很难」，孩子才敢继续试。" },
        new() { Bad = "你看看人家！", Good = "你上次做到了，这次我们再试一次。", Why = "横向比较制造羞耻，纵向比较制造信心。" },
        new() { Bad = "别哭了，有什么好哭的！", Good = "你现在很难过，我在这儿陪你。", Why = "否定情绪会让孩子学会隐藏，而不是学会调节。" },
        new() { Bad = "你就是不听话！", Good = "你现在很生气，我们先冷静一下再说。", Why = "给行为命名比给人贴标签，更容易换来合作。" },
        new() { Bad = "我为你付出这么多……", Good = "这是我愿意做的，你不用还。", Why = "恩情债会让孩子把「被爱」等同于「欠债」。" },
        new() { Bad = "你要努力啊！", Good = "方法不对，我们换个办法试试。", Why = "只强调努力，孩子会更用力地重复错误方法。" },
        new() { Bad = "你怎么又不理人？", Good = "你现在不想说话，等你想说了我听着。", Why = "给退出的空间，反而更容易等到他主动回来。" },
        new() { Bad = "再这样我就走了！", Good = "我在这儿等你，准备好了我们就走。", Why = "被丢下的恐惧，会让孩子把注意力放在「别被抛弃」上，而不是「该做什么」。" }
    };

    /// <summary>
    /// Ten signs; only the first three are marked Urgent = true (talk of not wanting to live,
    /// self-harm, hearing voices or believing someone means harm), and the remaining seven are
    /// false. Because the urgent ones come first, code that walks the list in order meets them
    /// before the others; a new urgent sign added lower down keeps its flag but loses that
    /// position.
    /// </summary>
    public static IReadOnlyList<WarningSign> Warnings { get; } = new List<WarningSign>
    {
        new() { Text = "说「不想活了」「想消失」，或把心爱的东西送人、突然特别平静地道别", Urgent = true },
        new() { Text = "出现自伤行为：撞头、抓自己、用东西划手臂", Urgent = true },
        new() { Text = "听到不存在的声音、坚信有人要害自己（需精神科评估）", Urgent = true },
        new() { Text = "情绪低落、对什么都提不起兴趣，持续两周以上", Urgent = false },
        new() { Text = "睡眠或食欲明显改变（整夜睡不着 / 整天想睡 / 突然吃很多或不吃）", Urgent = false },
        new() { Text = "已经学会的技能明显倒退（会说的话不说了、能自己上厕所又开始尿裤子）", Urgent = false },
        new() { Text = "反复头痛、肚子痛、呕吐，但检查不出身体原因", Urgent = false },
        new() { Text = "攻击行为明显增加，打人、咬人、砸东西，且持续加重", Urgent = false },
        new() { Text = "拒绝上学、拒绝出门，持续超过两周", Urgent = false },
        new() { Text = "长时间不说话、不和人眼神接触、把自己关在房间里", Urgent = false }
    };

    /// <summary>
    /// Each entry is a complete display line with the service name and number embedded in the text
    /// rather than held in separate fields; the third entry is emergency guidance that also carries
    /// the number 120.
    /// </summary>
    public static IReadOnlyList<string> Hotlines { get; } = new List<string>
    {
        "全国统一心理援助热线：12356（各地陆续开通，24 小时）",
        "全国卫生健康热线：12320（可咨询当地精神卫生机构）",
        "有自伤 / 自杀风险时：不要等待，立即前往就近医院急诊或精神科，或拨打 120"
    };
}
