/*
 * Holds the fixed help content as two static lists: the tab names and every help entry, each a
 * HelpTopic carrying its category, icon, title, summary and step lines. GetByCategory filters
 * Topics by exact category string, so a tab shows its entries in the order they appear in Topics,
 * not the order of the section comments. Both lists are built once, the first time the class is
 * used, and the HelpTopic objects are shared. Expansion state set through any list returned by
 * GetByCategory therefore shows up in every other list and on later visits in the same process.
 */
namespace KidsSafeDesktop.Models;

/// <summary>
/// 「如何使用」页面的帮助内容数据。
/// 说明书与语音配置指南合并为同一条目列表，逐条可折叠。
/// </summary>
public static class HelpData
{
    /// <summary>
    /// Tab names in display order. GetByCategory compares with ==, which is ordinal, so each
    /// entry's Category must match one of these three strings character for character, or no call
    /// with these names will return that entry. Adding a tab means adding its name here and using
    /// the identical string in the entries' Category.
    /// </summary>
    public static readonly List<string> Categories = new()
    {
        "操作指南", "语音配置", "常见问题"
    };

    /// <summary>
    /// Holds 35 entries with unique Ids: 23 under 操作指南, 5 under 语音配置 and 7 under 常见问题. The guide
    /// entries from stars to mindread are placed after the FAQ block, so GetByCategory("操作指南")
    /// returns them after lockout, following list position. Only home and tts-check set
    /// DefaultExpanded, and only tts-check, tts-windows, tts-android, faq-novoice and faq-taskbar
    /// set IsImportant. Every other entry keeps both flags false. It also keeps the default
    /// IsExpanded of false, since no initializer here sets IsExpanded.
    /// </summary>
    public static readonly List<HelpTopic> Topics = new()
    {
        // ---------------- 操作指南 ---------------- 
        new HelpTopic
        {
            // The circled step numbers ①②③ are literal text inside each string, not generated from
            // list position. Inserting, removing or reordering a step means renumbering the
            // following strings by hand. A line that starts with 💡, as in tts-windows, is simply
            // another step string with no special handling in this class.
            Id = "home", Category = "操作指南", Emoji = "🏠", Title = "首页怎么用", Summary = "认识首页上的每一个按钮",
            DefaultExpanded = true,
            Steps = new()
            {
                "① 头像：点一下可以修改昵称，最多 8 个字",
                "② 🎨 调色板：切换主题皮肤（森林 / 海洋 / 星空等）",
                "③ ☁️ 天气卡片：点一下可立即刷新天气和逐小时预报",
                "④ 账号徽章：登录后可同步家长端配置，没有账号也能离线使用",
                "⑤ 右下角「家长」：进入家长后台（需要验证）",
                "⑥ 左下角：显示当前版本号",
            }
        },
        new HelpTopic
        {
            Id = "games", Category = "操作指南", Emoji = "🎮", Title = "游戏乐园", Summary = "内置小游戏 + 15 款网页游戏，一个入口",
            Steps = new()
            {
                "① 包含看图识字、拼图配对、找颜色、听音选物、迷宫、连连看、数一数、涂鸦、大鱼吃小鱼、算术、数独、开心识字、拼音识字、百科问答、打地鼠、打字游戏、欢乐打气球、围棋小课堂、心灵感应魔法、俄罗斯方块等内置小游戏",
                "② 还内置 15 款网页小游戏（雷霆战机、五子棋、贪吃蛇、消消乐、斗兽棋、中国象棋、打企鹅、凑十、算术飞行员、点字成诗、汉字合体、听音识字、象形字翻翻看、小汽车大冒险、光线解谜），全部离线可玩",
                "③ 大厅顶部可在「全部 / 内置 / 网页」之间切换：内置游戏先选难度（简单 / 普通 / 困难），网页游戏点开即玩",
                "④ 内置游戏完成整局才会记录成绩到排行榜，中途退出不计分；家长可在后台单独开关某个内置游戏",
            }
        },
        new HelpTopic
        {
            Id = "go", Category = "操作指南", Emoji = "⚫", Title = "围棋小课堂", Summary = "9 路小棋盘，和电脑下一盘",
            Steps = new()
            {
                "① 小朋友执黑先手，点棋盘上的交叉点落子；离交叉点太远的点击不算落子",
                "② 棋子上下左右连成一块，周围空着的点就是「气」；把对方一块棋的气全堵住就能提掉它",
                "③ 自己落下后没有气的地方不能下（禁入点）；打劫时不能立刻提回来",
                "④ 下错了点「↩️ 悔棋」，会自动退回到该你下的时候（通常是两手）",
                "⑤ 点「🏁 数子」结束对局，按中国规则数子：棋子数加上自己围住的空点，多的一方获胜",
            }
        },
        new HelpTopic
        {
            Id = "poem", Category = "操作指南", Emoji = "📜", Title = "古诗学习", Summary = "26 首必背古诗，可朗读",
            Steps = new()
            {
                "① 按五个主题浏览：山水田园、四季风光、童趣生活、思念送别、励志哲理",
                "② 点开一首诗，可以看到正文、字词注释、白话译文和小知识",
                "③ 点「🔊 朗读一遍」用系统语音读全诗；没有中文语音包时不出声，按「语音配置」安装即可",
                "④ 底部「上一首 / 下一首」在当前主题里连续翻阅",
            }
        },
        new HelpTopic
        {
            Id = "learn", Category = "操作指南", Emoji = "📖", Title = "学习天地（口算）", Summary = "一年级～初三，共 9 个年级的口算与批改",
            Steps = new()
            {
                "① 选择年级：一到四年级现场随机出题；五年级起到初三按题库出题（覆盖小数、分数、有理数、方程、根式、函数）",
                "② 答完立即批改，并显示成绩报告",
                "③ 点「🔊 读题」可语音报题，数字用中文读法（如 23+5 读作「二十三 加 五」），平方、根号、括号也能读出来",
                "④ 答案是负数时点输入框右边的「±」切换正负号；小数直接打小数点",
            }
        },
        new HelpTopic
        {
            Id = "exam", Category = "操作指南", Emoji = "📝", Title = "模拟考试", Summary = "三～初三语数英模拟卷，交卷自动打分",
            Steps = new()
            {
                "① 进入「学习天地」，顶部切到「📝 模拟考试」",
                "② 选年级后，可看到语文、数学、英语各一套期末模拟卷（共 21 套、252 题）",
                "③ 一次一题，选择题和判断题点选项即可，填空题直接打字；可以「上一题 / 下一题」来回检查",
                "④ 最后一道题点「交卷」：按百分制打分，并逐题给出你的答案、正确答案和解析",
                "⑤ 填空题大小写、全角半角、前后空格、句末句号都不影响批改，同一道题有多种正确写法时写哪一种都算对",
            }
        },
        new HelpTopic
        {
            Id = "english", Category = "操作指南", Emoji = "🔤", Title = "英语学习", Summary = "单词认读 + 选择题练习",
            Steps = new()
            {
                "① 学习模式：单词卡片 + 英文发音朗读",
                "② 练习模式：看英文选中文，自动批改并出成绩报告",
                "③ 覆盖一年级～初三的词库：小学是动物、食物、颜色、家庭等生活词，初中扩展到比较级、旅行、健康、环境、科技与中考高频抽象词",
                "④ 英文发音需要系统安装「英语(美国)」语音包，详见「语音配置」",
            }
        },
        new HelpTopic
        {
            Id = "textbook", Category = "操作指南", Emoji = "📕", Title = "电子课本（小学语文 · 数学）", Summary = "语文 2 个版本、数学 9 个版本，一到六年级上下册",
            Steps = new()
            {
                "① 首页点「📕 电子课本」，先选科目（语文 / 数学），再选版本与年级",
                "② 点一本课本进入翻页：左右滑动或点屏幕左右半边翻页，底部滑块可以直接拖到某一页",
                "③ 点右上「🔍 放大」可拖动着看课文和生字表的小字",
                "④ 课本放在家长服务器上：需要家长在「家长中心 → 在线内容」里打开开关并填写服务器地址；数学有人教、北师大、苏教、青岛等 9 个版本，可先在电脑上看哪版和自己学校一致",
                "⑤ 看过的页会缓存在本机，下次翻同一页不用再联网；换服务器地址不会清掉已缓存的页",
                "⑥ 家长想下载或打印 PDF 原件，用电脑浏览器打开服务器地址，进「电子课本」页即可",
            }
        },
        new HelpTopic
        {
            Id = "media", Category = "操作指南", Emoji = "🎵", Title = "听一听（儿歌故事屋）", Summary = "离线内容，点开就能放",
            Steps = new()
            {
                "① 儿歌音乐盒：8 首经典童谣，音乐盒音色，点开自动播放",
                "② 安睡摇篮：雨声 / 海浪 / 白噪音，循环播放助宝宝入睡",
                "③ 睡前故事、国学启蒙、科普知识：由系统语音逐句朗读，当前朗读的句子会高亮",
                "④ 英语启蒙：英文原声朗读单词和句子",
                "⑤ 底部按钮可切换上一首 / 播放暂停 / 下一首，儿歌播完自动接下一首",
                "⑥ 全部内容随 App 打包，断网也能听；不再跳转任何外部网站",
            }
        },
        new HelpTopic
        {
            Id = "eye", Category = "操作指南", Emoji = "👀", Title = "眼保健操", Summary = "跟着语音引导保护视力",
            Steps = new()
            {
                "① 共 4 节，每节有倒计时和语音引导",
                "② 跟着提示音做动作即可，无需手动点下一步",
                "③ 建议每天做 1~2 次，做完后闭眼休息或远眺 1 分钟",
                "④ 语音引导需要中文语音包，详见「语音配置」",
            }
        },
        new HelpTopic
        {
            Id = "body", Category = "操作指南", Emoji = "🧍", Title = "身体百科", Summary = "认识身体各部位的奇妙知识",
            Steps = new()
            {
                "① 按「头部 / 四肢 / 身体内部」分类浏览",
                "② 点卡片查看详细说明和趣味小知识",
                "③ 点右上角「🔊」可朗读该部位名称",
            }
        },
        new HelpTopic
        {
            Id = "parent", Category = "操作指南", Emoji = "👨‍👩‍👧", Title = "家长后台", Summary = "应用白名单 / 时长 / 游戏开关 / 在线内容",
            Steps = new()
            {
                "① 入口：首页右下角「家长」→ 通过验证后进入",
                "② 应用管理：添加 / 移除允许孩子使用的应用",
                "③ 时长管理：设置每日可用时长与休息时段",
                "④ 游戏管理：单独开关某个小游戏，查看排行榜",
                "⑤ 在线内容：打开后宝宝听 / 宝宝看 / 亲子阅 / 故事屋 / 电子课本会从家长服务器取内容；关掉就只用本机内置内容，完全离线",
                "⑥ 账号与同步：登录后可与家长端服务器同步配置；服务器后台网页里也有同一个在线内容开关，以服务器下发的为准",
            }
        },
        new HelpTopic
        {
            Id = "lockout", Category = "操作指南", Emoji = "⏰", Title = "时间到了会怎样", Summary = "每日时长用尽后的处理",
            Steps = new()
            {
                "① 达到每日时长上限后，自动进入休息锁屏页",
                "② 锁屏期间无法返回桌面，需家长处理",
                "③ 家长可在后台调整时长或解锁",
                "④ 首页顶部的「剩余时间」可随时查看还剩多久",
            }
        },

        // ---------------- 语音配置 ---------------- 
        new HelpTopic
        {
            Id = "tts-check", Category = "语音配置", Emoji = "🔍", Title = "第一步：做个语音自检", Summary = "30 秒确认朗读到底能不能出声",
            IsImportant = true, DefaultExpanded = true,
            Steps = new()
            {
                "① 看本页顶部的状态灯：✅ 语音正常 / ⚠️ 未检测到语音包",
                "② 点「🔊 试听中文」——应该听到「你好，我是儿童安全桌面…」",
                "③ 点「🔤 试听英文」——应该听到英文测试句",
                "④ 听得见 → 语音已配置好，无需其他操作",
                "⑤ 听不见 → 按下面对应系统的步骤安装语音包",
                "⑥ 每次安装完，回来点「🔄 重新检测」确认",
            }
        },
        new HelpTopic
        {
            Id = "tts-windows", Category = "语音配置", Emoji = "🪟", Title = "Windows 安装语音包", Summary = "设置 → 时间和语言 → 语音",
            IsImportant = true,
            Steps = new()
            {
                "① 按 Win + I 打开「设置」，进入「时间和语言」",
                "② 点左侧「语音」（部分版本叫「语音识别」旁的「语音」）",
                "③ 点「管理语音」→「添加语音」",
                "④ 搜索「中文」，勾选「中文(中国)」，点「添加」，等待下载（需联网，约 1~3 分钟）",
                "⑤ 建议再添加「英语(美国)」——打字游戏和英语学习要用到英文发音",
                "⑥ 回到本页点「🔄 重新检测」，看到 ✅ 即配置完成",
                "💡 快捷入口：直接点本页「⚙️ 系统语音设置」按钮会自动跳转",
            }
        },
        new HelpTopic
        {
            Id = "tts-android", Category = "语音配置", Emoji = "🤖", Title = "Android 安装语音包", Summary = "设置 → 文字转语音(TTS)输出",
            IsImportant = true,
            Steps = new()
            {
                "① 打开手机「设置」→「系统」→「语言和输入法」",
                "② 找到「文字转语音(TTS)输出」并进入",
                "③ 选择「Google 文字转语音引擎」（没有就先到应用商店安装）",
                "④ 点引擎右边的设置图标 →「安装语音数据」",
                "⑤ 下载「中文（中国）」和「英语（美国）」",
                "⑥ 按音量键把「媒体音量」调大（注意不是铃声音量）",
                "⑦ 回到本页点「🔄 重新检测」确认",
            }
        },
        new HelpTopic
        {
            Id = "tts-nosound", Category = "语音配置", Emoji = "🎧", Title = "有语音包但还是没声音", Summary = "排查音量、蓝牙、勿扰模式",
            Steps = new()
            {
                "① 检查系统音量是否被静音或调到 0",
                "② 安卓请调「媒体音量」，不要只调铃声音量",
                "③ 如果连着蓝牙耳机/音箱，声音会走蓝牙设备，断开后重试",
                "④ 关闭「专注模式 / 勿扰模式」再试",
                "⑤ 完全退出 App 后重新打开一次",
                "⑥ 仍无效：回到本页点「🔄 重新检测」，把诊断信息发给家长排查",
            }
        },
        new HelpTopic
        {
            Id = "tts-english", Category = "语音配置", Emoji = "🗣️", Title = "英文单词读不出来", Summary = "缺英文语音包，中文能读英文不能读",
            Steps = new()
            {
                "① 中文能读、英文不能读 = 系统只装了中文语音包",
                "② Windows：设置 → 时间和语言 → 语音 → 添加「英语(美国)」",
                "③ Android：文字转语音设置 → 安装语音数据 → 英语(美国)",
                "④ 装完回到本页点「🔄 重新检测」",
                "⑤ 程序已做兜底：英文语音包缺失时会自动用系统默认语音尝试朗读",
            }
        },

        // ---------------- 常见问题 ---------------- 
        new HelpTopic
        {
            Id = "faq-novoice", Category = "常见问题", Emoji = "❓", Title = "所有朗读都没声音？", Summary = "99% 是系统没安装语音包",
            IsImportant = true,
            Steps = new()
            {
                "① 绝大多数情况是设备没有安装 TTS 语音包，App 无法凭空发声",
                "② 请切到「语音配置」页签，按 Windows / Android 步骤安装",
                "③ 装完点本页顶部「🔄 重新检测」，状态灯变 ✅ 即可",
                "④ 本页顶部的「⚙️ 系统语音设置」按钮可直接跳到系统设置页",
            }
        },
        new HelpTopic
        {
            Id = "faq-taskbar", Category = "常见问题", Emoji = "🖥️", Title = "电脑底部的任务栏不见了？", Summary = "儿童模式会隐藏任务栏，一键恢复",
            IsImportant = true,
            Steps = new()
            {
                "① 进入儿童模式后，程序会自动隐藏 Windows 任务栏，防止小朋友切走",
                "② 如果程序被意外关闭（崩溃 / 被强制结束），任务栏可能来不及恢复",
                "③ 最简单的办法：重新打开本 App，启动时会自检并自动恢复任务栏",
                "④ 也可以直接点本页上方的「🖥️ 恢复任务栏」按钮，立即找回",
                "⑤ 正常方式是：进入家长后台 → 退出儿童模式，任务栏会正常恢复",
                "⑥ 以上都无效时：按 Ctrl+Shift+Esc →「运行新任务」→ 输入 explorer.exe 回车",
            }
        },
        new HelpTopic
        {
            Id = "faq-weather", Category = "常见问题", Emoji = "🌦️", Title = "天气不显示 / 定位不准？", Summary = "需要联网，定位基于 IP",
            Steps = new()
            {
                "① 天气需要联网，先确认网络正常",
                "② 点首页天气卡片可手动刷新",
                "③ 定位基于 IP，通常只精确到城市级别，属于正常现象",
                "④ 长时间不显示，请检查是否禁止了 App 的联网权限",
            }
        },
        new HelpTopic
        {
            Id = "faq-media", Category = "常见问题", Emoji = "🎵", Title = "儿歌 / 故事播放没声音？", Summary = "内容是自带的，主要看媒体音量",
            Steps = new()
            {
                "① 儿歌、故事、百科都是 App 自带内容，不需要联网",
                "② 检查设备的媒体音量是否打开、有没有连到静音的蓝牙设备",
                "③ 安卓注意：媒体音量和铃声音量是分开的两项",
                "④ 首次播放会从 App 里解出音频，请耐心等一秒",
                "⑤ 「朗读类」内容（睡前故事、国学、英语、科普）用的是系统语音，需要设备装有语音包，见「语音配置」分类",
                "⑥ 「音乐盒 / 安睡摇篮」是音频文件，和系统语音无关，即使没装语音包也能出声",
            }
        },
        new HelpTopic
        {
            Id = "faq-parent", Category = "常见问题", Emoji = "🔐", Title = "忘记家长验证怎么办？", Summary = "服务端重置或重装",
            Steps = new()
            {
                "① 家长入口的验证方式由家长自行设定",
                "② 已绑定账号的，可在家长端服务器后台重置",
                "③ 无法找回时，可卸载重装（会清空本地数据）",
            }
        },
        new HelpTopic
        {
            Id = "faq-exit", Category = "常见问题", Emoji = "🚪", Title = "怎么退出儿童模式？", Summary = "家长入口验证后退出",
            Steps = new()
            {
                "① 首页右下角「家长」→ 通过验证 → 进入家长后台",
                "② 安卓端：在家长后台中退出桌面",
                "③ Windows：直接关闭窗口即可",
            }
        },
        new HelpTopic
        {
            Id = "faq-rank", Category = "常见问题", Emoji = "🏆", Title = "成绩没进排行榜？", Summary = "必须完成整局才计分",
            Steps = new()
            {
                "① 只有完成整局游戏才会记录成绩",
                "② 中途退出或强制返回不计分",
                "③ 排行榜按游戏分别统计，可在家长后台查看",
            }
        },

        // ---------- 关爱中心 · 星星 ----------
        new HelpTopic
        {
            Id = "stars", Category = "操作指南", Emoji = "⭐", Title = "星星与勋章", Summary = "玩完一局、学完一次都能拿星星",
            Steps = new()
            {
                "① 小游戏玩完一局会自动弹出「本局结算」：显示成绩、星级和本次获得的星星",
                "② 学习页右下角有「🌟 学完了」，点一下进入激励页并记一次学习打卡",
                "③ 「我的星星」里能看到总数、今天、连续天数和勋章墙（勋章自动解锁）",
                "④ 同一天重复玩同一局仍然记星星，但同一个故事每天只记一次，避免刷星",
                "⑤ 星星只存在本机，不上传、不排序、不显示给别的孩子看，避免攀比",
            }
        },

        // ---------- 星夜故事屋 ----------
        new HelpTopic
        {
            Id = "story-house", Category = "操作指南", Emoji = "🌙", Title = "星夜故事屋", Summary = "离线睡前故事，可以听",
            Steps = new()
            {
                "① 14 个故事分五类：童话、寓言、经典、想念爸妈、晚安；顶部可以搜索",
                "② 点故事进入播放页，点「▶ 播放」用系统语音逐段朗读，正在读的那段会高亮",
                "③ 可以调「朗读节奏」（慢 / 正常 / 稍快）和「声音风格」（温柔姐姐 / 慈祥爷爷 / 活泼小伙伴 / 标准）",
                "④ 声音风格调的是音高和停顿，不是换配音演员——一台设备通常只有一个中文音色",
                "⑤ 能设 5 / 10 / 15 分钟睡眠定时，时间到自动停下并道晚安",
                "⑥ 右上角 ☆ 收藏；点「📤 把故事做成图片卡」可以发给在外地的爸爸妈妈",
                "⑦ 不需要联网；听完一个故事当天记 2 颗星星",
            }
        },

        // ---------- 无限想象 ----------
        new HelpTopic
        {
            Id = "loom", Category = "操作指南", Emoji = "✨", Title = "无限想象", Summary = "和孩子一起编今晚的故事",
            Steps = new()
            {
                "① 在输入框说一句小心愿（比如「小兔子、下雨了、想睡觉」），或者点下面的灵感词条（最多 6 个），再点「✨ 生成」",
                "② 输入框右边的 🎤 可以说话输入：第一次用需要家长密码同意，之后就能直接用",
                "③ 五个小伙伴依次上场：灵感火花抓元素 → 场景星球搭场景 → 创作向导排四步逻辑 → 精修精灵润色 → 天赋瞭望归档",
                "④ 故事固定四段，按「想睡觉 → 遇到小困扰 → 温柔解决 → 安心入睡」的因果写，不会讲到一半逻辑崩掉",
                "⑤ 写完可以「🔊 读一读」（逐段朗读并高亮当前段）、「⭐ 收藏」进故事库，故事库里点开还能再听",
                "⑥ 「🌱 成长」里的六维是倾向不是成绩，也没有排名；「大模型故事引擎」默认关闭，要家长密码才能打开",
                "⑦ 全程不需要联网；每天前 3 个故事各记 2 颗星星，之后仍可继续编但不再记星（避免刷星）",
            }
        },

        // ---------- 家务小英雄 ----------
        new HelpTopic
        {
            Id = "chore", Category = "操作指南", Emoji = "🧹", Title = "家务小英雄", Summary = "做家务换家庭积分",
            Steps = new()
            {
                "① 孩子在「今日任务」点「完成」，任务进入「待确认」",
                "② 家长点右上角「家长」，输入家长密码后可以「确认」或「驳回」（驳回要写原因）",
                "③ 确认后积分入账；当天的任务全部完成额外 +10 分，连续 7 天额外 +20 分",
                "④ 「奖励商店」用积分兑换奖励，家长可以自己添加任务和奖励",
                "⑤ 「周报统计」可以看到一周每天得了多少分、最常做的三件事和打卡记录",
            }
        },

        // ---------- 关爱中心 · 心情 ----------
        new HelpTopic
        {
            Id = "care", Category = "操作指南", Emoji = "💗", Title = "关爱中心（心情日记）", Summary = "给孩子的情绪出口，只存本机",
            Steps = new()
            {
                "① 进去先点一个表情记录今天的心情，可以补一句话，也可以不写",
                "② 「心情日记」看最近 14 天趋势；「心理小课堂」有 10 节给孩子、10 节给家长看的课",
                "③ 「呼吸放松」是 4-7-8 呼吸，情绪上头时先让身体慢下来",
                "④ 「想对爸妈说」可以把想念写成一句话存下来，也能让系统读出来",
                "⑤ 所有内容只保存在这台设备，不上传、不同步；页面底部有 12355 等求助电话",
            }
        },

        // ---------- 儿童心理学 · 自闭症 ----------
        new HelpTopic
        {
            Id = "childpsych", Category = "操作指南", Emoji = "🧠", Title = "儿童心理学 · 自闭症关怀（公益）", Summary = "家长向科普长文，离线可读，不收费",
            Steps = new()
            {
                "① 入口：关爱中心 →「儿童心理学」卡片（带「公益项目」标识），内容随安装包走，不联网也能看",
                "② 分两页：「心理发展」讲儿童心理的四条基本规律和 0～18 岁六个阶段；「自闭症关怀」讲孤独症是什么、怎么早发现、怎么干预",
                "③ 自查看「11 次筛查时点」和「六个信号」两节：叫名字没反应、不会指、不分享兴趣、语言晚或倒退、玩法刻板、感觉异常",
                "④ 早发现最重要：国家给 0～6 岁安排了 11 次免费发育筛查，在社区卫生服务中心做；有疑虑直接去妇幼保健院或儿童精神科/发育行为儿科",
                "⑤ 页面里写清了有循证依据的干预方法、无效甚至有害的「疗法」、以及残联康复救助和 12385 热线",
                "⑥ 本页是公益内容，不含广告、课程推销或机构推荐，也不收集任何信息",
            }
        },

        // ---------- 抑郁症专区 ----------
        new HelpTopic
        {
            Id = "depression", Category = "操作指南", Emoji = "💙", Title = "抑郁症专区（公益）", Summary = "怎么早发现、怎么预防，附全国心理援助热线",
            Steps = new()
            {
                "① 入口：关爱中心 →「抑郁症专区」卡片（带「公益项目」标识），内容随安装包走，不联网也能看",
                "② 分三页：「认识与发现」讲抑郁和普通情绪低落的区别、孩子的六类信号、三条判断线；「预防与治疗」讲家庭预防的六件事和 2025 版指南的全病程治疗；「数据与求助」是官方统计和全国热线",
                "③ 判断要不要就医看三条线：持续两周以上、几乎每天大部分时间、已经影响上学吃饭睡觉",
                "④ 出现说不活了、身上有新伤痕、突然把东西送人或异常平静地道别——今天就别等，拨 120 并全程陪着",
                "⑤ 顶栏右侧的「求助」按钮一下跳到电话那一屏：12356（全国心理援助）、12355（青少年）、010-82951332（自杀干预）、400-161-9995（希望 24），安卓上点号码可直接拨出",
                "⑥ 内容依据《中国抑郁障碍防治指南（2025版）》，页脚列了全部资料出处；本页不替代诊断，也不做任何机构或药品推荐",
            }
        },

        // ---------- 教育孩子36计 ----------
        new HelpTopic
        {
            Id = "edu36", Category = "操作指南", Emoji = "📌", Title = "教育孩子 36 计（推荐）", Summary = "自卑、厌学、逆反、顶嘴，36 条具体做法",
            Steps = new()
            {
                "① 入口：关爱中心 →「教育孩子 36 计」卡片，内容随安装包走，不联网也能看",
                "② 顶部可按 6 类场景筛：放手与抗挫、自信与认可、沟通与情绪、规则与纠错、学习与榜样、品格与生活，每类 6 条",
                "③ 每条都是一张卡：计名 + 一句话说明 + 具体怎么做，比如「放手计」是别替他做、「倾听计」是先听完再判断",
                "④ 建议一次只用一两计：36 条同时上，孩子只会觉得被套路；遇到具体问题再去对应分类里挑",
                "⑤ 先做关系类（倾听、对等、尊子），再做管教类（处罚、训诫）；关系没建立，管教容易变成对抗",
                "⑥ 内容整理自人民日报推荐、光明少年杂志发布的《教育孩子“36计”》，页内注明出处；这是经验性方法，不替代心理评估",
            }
        },

        // ---------- 我的日记 ----------
        new HelpTopic
        {
            Id = "diary", Category = "操作指南", Emoji = "🔐", Title = "我的日记（自己设密码）", Summary = "孩子自己的密码本，离开自动锁上",
            Steps = new()
            {
                "① 首页点「🔐 我的日记」，或从「关爱中心」进去，第一次会让你设一个 4 位数字密码",
                "② 密码只有孩子知道，忘了没人能找回；连续输错会等待一段时间才能再试（最多 5 分钟），但日记不会被删",
                "③ 「✍️ 写一篇」可以起题目、选一个心情表情、写多长都行；不写题目也行，正文会自动保存",
                "④ 写的时候切出去（来电、锁屏）会自动保存，回来接着写；点「🔒」或离开页面会立刻重新锁上",
                "⑤ 顶部搜索框能搜标题和正文；点「🔊 读给我听」可以让系统把这一篇念出来",
                "⑥ 忘了密码只能请家长用「家长密码」重置：内容会保留，但家长也能看到——这一条写在设密码的页面上",
                "⑦ 日记只保存在这台设备，不上传、不同步，也不显示在家长面板里；删掉应用会一起删掉",
            }
        },

        // ---------------- 新增游戏 ----------
        new HelpTopic
        {
            Id = "mindread", Category = "操作指南", Emoji = "🔮", Title = "心灵感应魔法", Summary = "心里想一个数，让游戏猜出来",
            Steps = new()
            {
                "① 让孩子在心里想一个数字（小魔法 1~15 / 中魔法 1~31 / 大魔法 1~60），想好别念出来",
                "② 游戏会一张一张给卡片，每张问「有你想的数字吗」，孩子只回答「在」或「不在」",
                "③ 回答完后数字会跳几轮再落定，这就是「猜」出来的答案",
                "④ 数字不对多半是某张记混了——点「再试一次」重来，不算失败",
                "⑤ 揭晓后点「这是怎么做到的」会讲清楚原理：每张卡片有代号 1、2、4、8、16、32，在的卡片代号加起来就是答案（这就是二进制）",
                "⑥ 完成一局记 3 颗星星，看完揭秘记 4 颗；不联网，也不需要任何权限",
            }
        },
    };

    /// <summary>
    /// Builds a new List on every call, but it holds references to the same HelpTopic objects as
    /// Topics. Toggling an entry in the result therefore changes the shared instance, while adding
    /// to or removing from the result leaves Topics untouched. A category that matches nothing,
    /// such as an empty string, returns an empty list. For example, GetByCategory("语音配置") returns
    /// tts-check, tts-windows, tts-android, tts-nosound and tts-english, in that order.
    /// </summary>
    public static List<HelpTopic> GetByCategory(string category)
        => Topics.Where(t => t.Category == category).ToList();
}
