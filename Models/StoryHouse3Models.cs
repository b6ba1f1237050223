/*
 * Describes bedtime stories and a fixed catalog of them. Each story is an init-only record of text
 * fields plus a paragraph array, from which a tag line, a reading-time estimate and the joined
 * full text are computed on every read. The catalog holds a category list whose first entry means
 * no filter, the stories in one static list, and two lookups: filtering by exact category name and
 * finding by exact Id. Neither lookup caches; both walk the story list in order on each call.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace KidsSafeDesktop.Models;

/// <summary>
/// Properties are init-only, so a story is filled in by an object initializer; the derived text
/// properties are recomputed from Paragraphs on each access rather than stored.
/// </summary>
public class BedtimeStory
{
    /// <summary>
    /// Find compares this with == against the requested id and returns the first hit, so two
    /// stories sharing an Id would leave the later one unreachable through Find; the catalog's 14
    /// ids are all distinct.
    /// </summary>
    public string Id { get; init; } = string.Empty;
    public string Emoji { get; init; } = "📖";
    public string Title { get; init; } = string.Empty;
    /// <summary>
    /// ByCategory filters by exact, case-sensitive equality with this value, so a story is only
    /// found by that filter if its category is spelled exactly as in Categories, with no extra
    /// spaces.
    /// </summary>
    public string Category { get; init; } = "童话";
    public string Summary { get; init; } = string.Empty;
    public string Moral { get; init; } = string.Empty;
    /// <summary>
    /// Drives the three computed properties. With the empty default, TagText shows 0 段 and FullText
    /// is empty, while MinutesText still says 约 1 分钟 because the estimate is clamped to at least 1.
    /// Lengths are counted in UTF-16 chars, punctuation included, and divided with integer
    /// division: 500 chars gives 500 / 180 = 2, so 约 2 分钟; 170 chars gives 0, raised to 1.
    /// </summary>
    public string[] Paragraphs { get; init; } = Array.Empty<string>();
    /// <summary>标签：「🌙 童话 · 6 段」。</summary>
    public string TagText => $"🌙 {Category} · {Paragraphs.Length} 段";
    /// <summary>预计用时，按中文朗读约 180 字/分钟估算。</summary>
    public string MinutesText => $"约 {Math.Max(1, Paragraphs.Sum(p => p.Length) / 180)} 分钟";
    /// <summary>
    /// Joins with single newlines and no trailing one, so six paragraphs produce five line breaks.
    /// </summary>
    public string FullText => string.Join("\n", Paragraphs);
}

/// <summary>
/// Static lookup over the built-in story list; nothing here loads or saves data.
/// </summary>
public static class StoryHouseCatalog
{
    /// <summary>
    /// Index 0, 全部, is the value ByCategory treats as no filter; each of the other five matches the
    /// Category of at least one story in All.
    /// </summary>
    public static readonly string[] Categories = { "全部", "童话", "寓言", "经典", "想念爸妈", "晚安" };

    /// <summary>
    /// Being a static readonly field fixes only the reference; the List itself can still be
    /// changed. ByCategory returns this very instance for 全部, so edits made through that result
    /// also show up in All and Find. Fourteen stories; their order here is the order both lookups
    /// scan and return.
    /// </summary>
    public static readonly List<BedtimeStory> All = new()
    {
        new() { Id="star", Emoji="⭐", Title="小星星的故事", Category="晚安",
            Summary="一颗想睡觉的小星星，在夜空中寻找自己的小床。",
            Moral="月亮妈妈的爱，和爸爸妈妈的爱一样，一直在你头顶上。",
            Paragraphs=new[]{
                "在很高很高的夜空里，住着一颗小星星。它每天晚上都要亮起来，给地上的人们照路。可是今天，小星星觉得很困很困，它打了一个大大的哈欠。",
                "“我想去睡觉。”小星星对月亮妈妈说。月亮妈妈温柔地笑了：“好孩子，你先去找一朵软软的云当小床吧。”",
                "小星星飘呀飘，飘到一朵白白胖胖的云旁边。它轻轻躺了上去，哇，就像躺在棉花糖上一样软。云朵轻轻摇着，像一只大大的摇篮。",
                "小星星闭上了眼睛，一闪一闪的光慢慢变弱了。月亮妈妈给它盖上一片星光被子，轻轻地说：“睡吧，小星星，明天晚上再亮起来。”",
                "地上有个小朋友抬头望着天空，问：“妈妈，那颗小星星怎么不亮了？”妈妈笑着说：“因为它睡着啦，宝贝，你也该睡了。”",
                "小星星做了一个甜甜的梦。晚安，小星星。晚安，小朋友。"}},
        new() { Id="tortoise", Emoji="🐢", Title="龟兔赛跑", Category="寓言",
            Summary="骄傲的兔子和踏实的乌龟比赛跑步，谁会赢呢？",
            Moral="跑得快不一定赢，坚持到底才是真正的冠军。",
            Paragraphs=new[]{
                "森林里要举行一场跑步比赛，跑得最快的兔子和慢吞吞的乌龟比一比。兔子哈哈大笑：“你这么慢，怎么可能赢我？”",
                "比赛开始了。兔子“嗖”地一下冲了出去，跑了好远好远。回头看，乌龟还在起点慢慢爬呢。兔子想：“反正它那么慢，我先睡一觉也不迟。”",
                "于是兔子靠在大树下，呼噜呼噜睡着了。乌龟呢，一步一步，慢慢地、稳稳地向前爬。它不着急，也不停下，一直爬呀爬。",
                "等兔子醒来的时候，太阳都快下山了。它赶紧往终点跑，可是，哎呀，乌龟已经到了终点，大家正围着它欢呼呢。",
                "兔子红着脸低下了头。乌龟笑着说：“跑得快不一定赢，坚持到底才是真正的冠军。”",
                "从那以后，兔子再也不骄傲了。晚安，小宝贝，明天也要做一个坚持到底的好孩子。"}},
        new() { Id="pigs", Emoji="🐷", Title="三只小猪", Category="童话",
            Summary="三只小猪盖房子，大灰狼来了谁的房子最结实？",
            Moral="认真做一件事，看起来慢，其实最省事。",
            Paragraphs=new[]{
                "猪妈妈有三个孩子：老大、老二和老三。他们长大了，要各自去盖自己的房子。",
                "老大最懒，用稻草随便搭了一间草房，一会儿就盖好了，便去睡大觉。老二用木头钉了一间木房，也很快盖好，跑去玩耍。老三最勤快，一块一块地砌砖头，累得满头大汗，盖了一间结实的砖房。",
                "大灰狼来了。它走到老大的草房前，“呼”地一吹，草房飞走了。老大赶紧跑进老二的木房。大灰狼使劲一撞，木房也倒了。两只小猪拼命跑进老三的砖房。",
                "大灰狼又来吹，吹不动；又来撞，撞不开，头都撞晕了。它爬上屋顶，想从烟囱钻进去。聪明的老三在火炉上烧了一大锅热水。",
                "大灰狼“扑通”掉进锅里，烫得嗷嗷叫，夹着尾巴逃跑了，再也不敢来了。",
                "三只小猪从此住在一起，快快乐乐。老大和老二也学会了：只有勤劳踏实，才能把日子过好。晚安，勤劳的小宝贝。"}},
        new() { Id="duckling", Emoji="🦆", Title="丑小鸭", Category="经典",
            Summary="一只被嘲笑的丑小鸭，原来是最美的白天鹅。",
            Moral="你和别人不一样的地方，可能正是你将来最了不起的地方。",
            Paragraphs=new[]{
                "夏天，鸭妈妈孵出了一窝小鸭，其中有一只又大又灰，大家都叫它丑小鸭。哥哥姐姐啄它，小鸡笑它，连狗见了它都皱眉头。",
                "“我太难看了。”丑小鸭伤心地离开了家，独自在外面流浪。秋天到了，它躲进芦苇丛，看到一群美丽的天鹅飞过，心里想：“要是我能像它们那样美就好了。”",
                "冬天很冷很冷，丑小鸭差点冻僵，幸好一个农夫救了它。春天终于来了，丑小鸭来到湖边，低头一看，水里倒映着一只雪白的天鹅。",
                "“这是谁？”它拍拍翅膀，竟飞了起来。原来，它不是鸭子，是一只长大的白天鹅。别的天鹅都游过来，友好地向它点头。孩子们指着它喊：“看，那只新来的天鹅最漂亮。”",
                "丑小鸭开心极了，但它一点也不骄傲，因为它懂得被人嘲笑的滋味。它把头轻轻埋进翅膀，心里暖暖的。",
                "晚安，你也是最棒的那一个。"}},
        new() { Id="frog", Emoji="🐸", Title="青蛙王子", Category="童话",
            Summary="一只会说话的青蛙，原来是被施了魔法的王子。",
            Moral="答应了别人的事，就要做到。",
            Paragraphs=new[]{
                "小公主的金球掉进了深井里，她急得哭了。一只青蛙探出头说：“别哭，我帮你捞，但你得让我做你的好朋友，和我一起吃饭、玩耍。”",
                "公主答应了。青蛙捞回金球，公主拿了球就跑，把青蛙忘在脑后。晚上，青蛙找上门来，呱呱地敲门。国王问明情况，严肃地说：“答应了别人，就一定要做到。”",
                "公主只好让青蛙进来。青蛙和她一起吃晚饭，还说要睡在她的小床上。公主嫌它又丑又黏，心里一百个不愿意。可青蛙说：“请你信守诺言。”",
                "公主终于鼓起勇气，轻轻把青蛙放到枕边。忽然，一团金光，青蛙变成了一位英俊的王子。原来他被坏女巫施了魔法，只有一位守信的姑娘才能救他。",
                "王子向公主道谢，两人成了最好的朋友。国王笑着说：“守信的人，总会遇见美好的事。”",
                "晚安，说话算数的小宝贝。"}},
        new() { Id="redhood", Emoji="👧", Title="小红帽", Category="经典",
            Summary="小红帽去探望外婆，路上遇到了大灰狼。",
            Moral="听话、不走小路、不跟陌生人走，这不是胆小，是保护自己。",
            Paragraphs=new[]{
                "从前有个小姑娘，大家都叫她小红帽，因为她总戴一顶红色的小帽子。一天，妈妈让她给生病的外婆送蛋糕和果汁。",
                "“记住，不要离开大路，也不要和陌生人说话。”妈妈叮嘱道。小红帽点点头，提着小篮子出发了。",
                "森林里有一只大灰狼，它看到小红帽，馋得直流口水。“小姑娘，你去哪儿呀？”小红帽忘了妈妈的话，说：“我去外婆家。”",
                "大灰狼抄近路先跑到外婆家，把外婆藏进了衣柜，自己穿上外婆的睡衣，戴上睡帽，躺在床上装外婆。",
                "小红帽来了，走到床边说：“外婆，你的耳朵好大呀！”“为了听你说话呀。”“外婆，你的嘴巴好大呀！”“为了把你吃掉！”大灰狼扑了过来。",
                "就在这时，一个猎人伯伯冲了进来，救出了小红帽和外婆。大灰狼吓得夹着尾巴逃跑了。",
                "从此小红帽记住了：听话不乱跑，不跟陌生人说话。晚安，做个乖宝贝。"}},
        new() { Id="snowwhite", Emoji="👸", Title="白雪公主", Category="经典",
            Summary="善良的白雪公主和七个小矮人的故事。",
            Moral="善良的人，总会遇到愿意帮她的人。",
            Paragraphs=new[]{
                "从前有位公主，皮肤像雪一样白，嘴唇像血一样红，大家叫她白雪公主。她的继母王后很美却很坏，有一面魔镜。",
                "魔镜说白雪公主比她美，王后气坏了，派人把公主赶进森林。白雪公主跑啊跑，天黑了，发现一间小木屋，就在里面睡着了。",
                "原来这是七个小矮人的家。小矮人们回来，都很喜欢这个善良的姑娘，让她住了下来。",
                "坏王后从魔镜那里知道公主还活着，扮成老奶奶，拿着一个红苹果去找她。“好心的姑娘，尝尝这苹果吧。”白雪公主咬了一口，倒在了地上。",
                "小矮人们伤心地把公主放进水晶棺材。有一天，一位王子路过，深深爱上了她。他俯下身，轻轻亲了公主一下。",
                "奇迹发生了——白雪公主睁开了眼睛。王子和公主举行了盛大的婚礼，小矮人们也来跳舞庆祝。",
                "善良的人终会有好报。晚安，善良的小宝贝。"}},
        new() { Id="sleeping", Emoji="💫", Title="睡美人", Category="经典",
            Summary="被纺锤刺伤沉睡百年的公主，等来王子的吻。",
            Moral="再长的等待，也会有美好的结局。",
            Paragraphs=new[]{
                "国王和王后终于有了一个可爱的小公主，举办宴会请来十二位仙女祝福。没被邀请的坏仙女突然闯进来，生气地说：“你十五岁时会被纺锤刺伤，永远沉睡！”",
                "第十二位仙女连忙说：“不是永远，是沉睡一百年，会有王子来唤醒你。”",
                "国王下令烧掉所有纺锤。可公主十五岁那天，在古塔里发现一位老奶奶在纺线。她好奇地碰了一下纺锤，立刻沉沉睡去。整个王宫都睡着了，城堡外长满了玫瑰藤蔓。",
                "一百年过去了，一位勇敢的王子来到这里。玫瑰自动让出一条路，他走进城堡，看见美丽的公主静静躺在床上。王子忍不住轻轻吻了她。",
                "公主睁开了眼睛。国王、王后、仆人、马匹、猎狗，全都醒了过来，就像做了一场长长的梦。",
                "王子和公主举行了婚礼，从此幸福地生活在一起。晚安，做个甜甜的好梦。"}},
        new() { Id="crow", Emoji="🐦", Title="乌鸦喝水", Category="寓言",
            Summary="瓶子里的水喝不到，乌鸦想出了什么办法？",
            Moral="遇到难题先别急，动动脑子就有办法。",
            Paragraphs=new[]{
                "一只乌鸦飞了很久，口渴得厉害。它看见地上有一个瓶子，瓶子里有水，高兴极了。",
                "可是瓶子很高，瓶口又小，水只有半瓶。乌鸦把嘴伸进去，怎么也够不着。它急得团团转。",
                "乌鸦没有放弃。它看了看四周，发现地上有许多小石子。它想出办法了。",
                "它叼起一颗小石子，放进瓶子里。石子沉下去，水面升高了一点点。它又叼一颗，又放一颗，一颗一颗，不停不休。",
                "水面慢慢升高，升到了瓶口。乌鸦低下头，痛痛快快地喝了个饱。",
                "喝完水，乌鸦拍拍翅膀飞走了。晚安，爱动脑筋的小宝贝。"}},
        new() { Id="pony", Emoji="🐴", Title="小马过河", Category="寓言",
            Summary="河水到底是深是浅？小马自己去试了试。",
            Moral="别人说的不一定适合你，自己试一试才知道。",
            Paragraphs=new[]{
                "小马要把半袋麦子送到磨坊去。走到半路，一条小河挡住了去路。河水哗哗地流，小马有点害怕。",
                "它问老牛：“牛伯伯，这条河我能过去吗？”老牛说：“不深不深，才到我的小腿。”",
                "小马刚要走，一只松鼠跳下来大叫：“别去别去，河水可深了，昨天还淹死了我的伙伴。”",
                "小马糊涂了：牛伯伯说不深，松鼠说很深，那我该怎么办呢？它只好回家问妈妈。",
                "妈妈说：“光听别人说不行，你去试一试就知道了。”小马回到河边，小心地一步一步走进水里。",
                "原来河水既不像老牛说的那么浅，也不像松鼠说的那么深。小马顺利过了河，心里特别自豪。晚安，勇敢试一试的小宝贝。"}},
        new() { Id="phone", Emoji="📞", Title="爸爸妈妈的电话", Category="想念爸妈",
            Summary="小满很想爸爸妈妈，奶奶教她把想念变成一件可以做的事。",
            Moral="想念不是坏事情，它说明你心里装着爱。",
            Paragraphs=new[]{
                "小满的爸爸妈妈在外地工作，一年只能回来几次。今天晚上，小满躺在床上，听见窗外的风，忽然特别想他们，眼泪就掉了下来。",
                "奶奶走进来，坐在床边，轻轻拍着她的背：“想他们啦？”小满点点头，说不出话。",
                "奶奶说：“想念不是坏事情，它说明你心里装着爱。我们把想念变成一件事，好不好？”",
                "小满拿出小本子，写下今天最想告诉爸爸妈妈的三件事：我今天自己系好了鞋带；我吃了两碗饭；我想你们了。",
                "写完之后，小满给妈妈发了一条语音。很快，手机响了，妈妈的声音从里面传出来：“小满，妈妈也想你，你今天真棒。”",
                "小满抱着手机笑了。她发现想念还在，但心里不难受了，因为她知道，自己被人惦记着。",
                "晚安，小满。晚安，所有想念爸爸妈妈的孩子。"}},
        new() { Id="moonbear", Emoji="🧸", Title="月亮上的小熊", Category="晚安",
            Summary="小熊睡不着，月亮带它把白天的烦恼一个个放下。",
            Moral="今天的难过可以放下，明天还可以重新开始。",
            Paragraphs=new[]{
                "小熊躺在床上，翻来覆去睡不着。它心里装着好多事：今天被小朋友抢了玩具，今天的画被说不好看，今天想妈妈了。",
                "月亮从窗口探进头来，问：“小熊，你心里是不是装了太多东西？”小熊说：“是呀，装得满满的，睡不着。”",
                "月亮说：“我们一个一个拿出来，放到我这儿，我替你保管。”",
                "小熊先放下了“被抢玩具”的气，月亮把它装进一朵云里。又放下了“画不好看”的难过，月亮把它放进一条小河里冲走了。",
                "最后，小熊说：“我想妈妈。”月亮轻轻地说：“想念不用放下，你可以抱着它睡。想念会变成梦，梦里就能见到妈妈。”",
                "小熊把想念抱在怀里，慢慢闭上了眼睛。窗外的月亮，一直亮着。",
                "晚安，小熊。晚安，你。"}},
        new() { Id="hare", Emoji="🦊", Title="小狐狸的第一颗牙", Category="晚安",
            Summary="小狐狸掉了一颗牙，有点害怕，妈妈说这是长大的记号。",
            Moral="身体的变化不是坏事，那是你在长大。",
            Paragraphs=new[]{
                "小狐狸吃苹果的时候，“咯噔”一声，一颗牙掉了下来。它看着手心里的牙，有点慌。",
                "“妈妈，我是不是生病了？”小狐狸说。妈妈笑了，把它抱起来：“不是生病，是你在长大呀。”",
                "妈妈拿出一面小镜子：“你看，这里会冒出一颗新的牙，比原来的更结实。”",
                "小狐狸把牙洗干净，放在枕头底下。妈妈说：“今晚许一个愿，说不定会实现。”",
                "小狐狸闭上眼睛，认真地许愿：希望明天还能吃到甜甜的苹果。",
                "第二天早上，枕头底下真的多了一颗小小的星星贴纸。小狐狸摸摸自己的牙床，那里鼓鼓的，新的牙正在长出来。",
                "晚安，正在长大的小宝贝。"}},
        new() { Id="grandma", Emoji="👵", Title="奶奶的针线", Category="想念爸妈",
            Summary="奶奶把旧衣服改成新书包，小满觉得里面缝进了很多爱。",
            Moral="爱不一定说得出口，它常常藏在一件件小事里。",
            Paragraphs=new[]{
                "开学前，小满想要一个新书包。可是家里最近不宽裕，她没说出口。",
                "奶奶看出来了。她从柜子里翻出一件爸爸小时候的旧外套，说：“咱们做一个新的。”",
                "奶奶戴上老花镜，一针一线地缝。手指被扎了一下，她含了含，又继续缝。",
                "三天后，一个结实的布书包做好了。上面还缝了一个小口袋，正好放小满的铅笔。",
                "小满背上书包，忽然觉得里面装的不只是书，还有奶奶三天的时间和爸爸小时候的影子。",
                "她抱住奶奶，说：“这是我最好的书包。”奶奶笑得眼睛都弯了。",
                "晚安，小满。晚安，被爱包围的孩子。"}}
    };

    public static List<BedtimeStory> ByCategory(string category)
    {
        // Null, empty or whitespace-only input is treated like 全部. For null, the == test is false
        // but IsNullOrWhiteSpace is true, so the whole catalog comes back rather than an empty
        // list.
        if (category == "全部" || string.IsNullOrWhiteSpace(category)) return All;
        // Any other value builds a new list in All's order; an unknown name such as 科幻, or 童话 with
        // a trailing space, yields an empty list, never null.
        return All.Where(s => s.Category == category).ToList();
    }

    /// <summary>
    /// Linear scan returning the first story whose Id equals id, or null when none does; a null id
    /// matches nothing because every catalog Id is non-empty.
    /// </summary>
    public static BedtimeStory? Find(string id) => All.FirstOrDefault(s => s.Id == id);
}
