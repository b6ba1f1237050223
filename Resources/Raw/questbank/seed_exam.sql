-- 模拟试卷种子：QuestionBank 先自己建好 exam_paper / exam_question 表，再把本脚本整段放进一个事务里执行。
-- 本脚本改动后 meta.seed_fingerprint 会变，QuestionBank 会整体重导，所以先清空再写入。
-- subject：chinese / math / english；kind：choice（options 用 | 分隔，answer 为 A-D）、
-- judge（answer 为 对 / 错）、fill（answer 可用 | 列出都算对的写法，第一个用于展示）。
DELETE FROM exam_question;
DELETE FROM exam_paper;

INSERT INTO exam_paper(code, grade, subject, title, term, duration_min, note) VALUES
('g1-chinese-01', 1, 'chinese', '一年级语文 · 拼音与识字小测', '上学期', 30, '看清题目，一题一题慢慢做。'),
('g1-math-01', 1, 'math', '一年级数学 · 20 以内加减法', '上学期', 30, ''),
('g3-english-01', 3, 'english', '三年级英语 · 天气与职业', '下学期', 40, ''),
('g5-math-01', 5, 'math', '五年级数学 · 小数乘除法', '上学期', 45, ''),
('g7-math-01', 7, 'math', '初一数学 · 有理数运算', '上学期', 45, ''),
('g8-english-01', 8, 'english', '初二英语 · 健康与环境', '下学期', 45, ''),
('g9-chinese-01', 9, 'chinese', '初三语文 · 古诗文积累', '下学期', 45, '默写题注意不要写错别字。');

INSERT INTO exam_question(paper_id, ordinal, kind, stem, options, answer, explain) VALUES
((SELECT id FROM exam_paper WHERE code = 'g1-chinese-01'), 1, 'choice', '“日”字的拼音是哪一个？', 'rì|rè|lì|yì', 'A', '日读 rì，翘舌音 r 加 i。'),
((SELECT id FROM exam_paper WHERE code = 'g1-chinese-01'), 2, 'choice', '下面哪个字是“口”字旁？', '吃|打|林|明', 'A', '“吃”的左边是口字旁；打是提手旁，林是木字旁，明是日字旁。'),
((SELECT id FROM exam_paper WHERE code = 'g1-chinese-01'), 3, 'fill', '“大”的反义词是____。', '', '小', '大和小意思相反。'),
((SELECT id FROM exam_paper WHERE code = 'g1-chinese-01'), 4, 'judge', '“山”字一共有 3 画。', '', '对', '山：竖、竖折、竖，一共 3 画。'),
((SELECT id FROM exam_paper WHERE code = 'g1-chinese-01'), 5, 'fill', '按顺序写：一、二、三、四、____。', '', '五', '一二三四五，数字按顺序排列。'),
((SELECT id FROM exam_paper WHERE code = 'g1-chinese-01'), 6, 'judge', '“人”和“入”是同一个字。', '', '错', '“人”是撇在左、捺在右；“入”的撇短、捺长，是两个不同的字。');

INSERT INTO exam_question(paper_id, ordinal, kind, stem, options, answer, explain) VALUES
((SELECT id FROM exam_paper WHERE code = 'g1-math-01'), 1, 'fill', '8 + 7 = ____', '', '15', '8 + 2 = 10，再加 5 得 15（凑十法）。'),
((SELECT id FROM exam_paper WHERE code = 'g1-math-01'), 2, 'fill', '16 - 9 = ____', '', '7', '16 - 6 = 10，再减 3 得 7（破十法）。'),
((SELECT id FROM exam_paper WHERE code = 'g1-math-01'), 3, 'choice', '下面哪个数最大？', '12|21|19|9', 'B', '先比十位：21 的十位是 2，最大。'),
((SELECT id FROM exam_paper WHERE code = 'g1-math-01'), 4, 'judge', '10 比 9 多 1。', '', '对', '10 - 9 = 1。'),
((SELECT id FROM exam_paper WHERE code = 'g1-math-01'), 5, 'choice', '小明有 5 个苹果，妈妈又给了他 4 个，现在一共有几个？', '8 个|9 个|10 个|1 个', 'B', '5 + 4 = 9。'),
((SELECT id FROM exam_paper WHERE code = 'g1-math-01'), 6, 'fill', '比 13 少 5 的数是____。', '', '8', '13 - 5 = 8。');

INSERT INTO exam_question(paper_id, ordinal, kind, stem, options, answer, explain) VALUES
((SELECT id FROM exam_paper WHERE code = 'g3-english-01'), 1, 'choice', '“晴朗的”用英语怎么说？', 'rainy|sunny|windy|snowy', 'B', 'sunny 晴朗的；rainy 下雨的；windy 有风的；snowy 下雪的。'),
((SELECT id FROM exam_paper WHERE code = 'g3-english-01'), 2, 'choice', 'A ____ works in a hospital.', 'farmer|driver|doctor|cook', 'C', '在医院工作的是医生 doctor。'),
((SELECT id FROM exam_paper WHERE code = 'g3-english-01'), 3, 'fill', '写出 teacher 的中文意思：____', '', '老师|教师', 'teacher 是老师、教师。'),
((SELECT id FROM exam_paper WHERE code = 'g3-english-01'), 4, 'judge', 'cloudy 的意思是“多云的”。', '', '对', 'cloud 云 + y → cloudy 多云的。'),
((SELECT id FROM exam_paper WHERE code = 'g3-english-01'), 5, 'fill', 'It''s ____ today. Let''s make a snowman!（填一个天气单词）', '', 'snowy', '能堆雪人，说明在下雪：snowy。'),
((SELECT id FROM exam_paper WHERE code = 'g3-english-01'), 6, 'choice', '— What''s the weather like today? — ____', 'It''s rainy.|I''m a teacher.|Yes, it is.|It''s a bus.', 'A', '问天气，用 It''s + 天气形容词 回答。');

INSERT INTO exam_question(paper_id, ordinal, kind, stem, options, answer, explain) VALUES
((SELECT id FROM exam_paper WHERE code = 'g5-math-01'), 1, 'fill', '2.5 × 4 = ____', '', '10', '2.5 × 4 = 10。'),
((SELECT id FROM exam_paper WHERE code = 'g5-math-01'), 2, 'fill', '7.2 ÷ 0.9 = ____', '', '8', '被除数和除数同时扩大 10 倍：72 ÷ 9 = 8。'),
((SELECT id FROM exam_paper WHERE code = 'g5-math-01'), 3, 'choice', '3.6 × 0.5 的积是多少？', '0.18|1.8|18|7.2', 'B', '36 × 5 = 180，两个因数共两位小数，积是 1.80 = 1.8。'),
((SELECT id FROM exam_paper WHERE code = 'g5-math-01'), 4, 'judge', '一个数（0 除外）乘一个小于 1 的数（0 除外），积比原来的数小。', '', '对', '乘的数小于 1，相当于只取原数的一部分，积变小。'),
((SELECT id FROM exam_paper WHERE code = 'g5-math-01'), 5, 'fill', '一个长方形长 4.5 米，宽 2 米，面积是____平方米。', '', '9', '长方形面积 = 长 × 宽 = 4.5 × 2 = 9。'),
((SELECT id FROM exam_paper WHERE code = 'g5-math-01'), 6, 'choice', '1.25 × 8 = ?', '1|10|100|0.1', 'B', '125 × 8 = 1000，积有两位小数：10.00 = 10。');

INSERT INTO exam_question(paper_id, ordinal, kind, stem, options, answer, explain) VALUES
((SELECT id FROM exam_paper WHERE code = 'g7-math-01'), 1, 'fill', '-8 + 5 = ____', '', '-3', '异号两数相加，取绝对值较大的符号，再用大绝对值减小绝对值：-(8 - 5) = -3。'),
((SELECT id FROM exam_paper WHERE code = 'g7-math-01'), 2, 'fill', '(-6) × (-7) = ____', '', '42', '同号两数相乘得正，6 × 7 = 42。'),
((SELECT id FROM exam_paper WHERE code = 'g7-math-01'), 3, 'choice', '下列各数中，最小的是哪一个？', '-3|0|-1|2', 'A', '负数小于 0 小于正数；两个负数比较，绝对值大的反而小，所以 -3 最小。'),
((SELECT id FROM exam_paper WHERE code = 'g7-math-01'), 4, 'judge', '-2 的相反数是 2。', '', '对', '只有符号不同的两个数互为相反数。'),
((SELECT id FROM exam_paper WHERE code = 'g7-math-01'), 5, 'fill', '|-9| = ____', '', '9', '负数的绝对值是它的相反数。'),
((SELECT id FROM exam_paper WHERE code = 'g7-math-01'), 6, 'choice', '(-2)³ 的值是多少？', '-6|-8|8|6', 'B', '(-2) × (-2) × (-2) = -8，负数的奇次幂是负数。'),
((SELECT id FROM exam_paper WHERE code = 'g7-math-01'), 7, 'judge', '0 既不是正数，也不是负数。', '', '对', '0 是正数和负数的分界。');

INSERT INTO exam_question(paper_id, ordinal, kind, stem, options, answer, explain) VALUES
((SELECT id FROM exam_paper WHERE code = 'g8-english-01'), 1, 'choice', '— I have a bad cough. — You should ____.', 'eat more ice cream|see a doctor|stay up late|go swimming in cold water', 'B', '咳嗽得厉害，应该去看医生：see a doctor。'),
((SELECT id FROM exam_paper WHERE code = 'g8-english-01'), 2, 'fill', '写出 environment 的中文意思：____', '', '环境', 'environment 环境。'),
((SELECT id FROM exam_paper WHERE code = 'g8-english-01'), 3, 'choice', 'We should ____ paper and bottles to protect the environment.', 'recycle|throw|burn|waste', 'A', 'recycle 回收利用。'),
((SELECT id FROM exam_paper WHERE code = 'g8-english-01'), 4, 'judge', 'fever 的意思是“咳嗽”。', '', '错', 'fever 是发烧，咳嗽是 cough。'),
((SELECT id FROM exam_paper WHERE code = 'g8-english-01'), 5, 'fill', 'I have a headache, ____ I can''t go to school today.（填一个表示“所以”的连词）', '', 'so', '表示结果，用 so。');

INSERT INTO exam_question(paper_id, ordinal, kind, stem, options, answer, explain) VALUES
((SELECT id FROM exam_paper WHERE code = 'g9-chinese-01'), 1, 'fill', '海内存知己，____。（王勃《送杜少府之任蜀州》）', '', '天涯若比邻', '意思是：四海之内有知心朋友，远在天边也像近邻一样。'),
((SELECT id FROM exam_paper WHERE code = 'g9-chinese-01'), 2, 'choice', '“先天下之忧而忧，后天下之乐而乐”出自哪篇文章？', '《岳阳楼记》|《醉翁亭记》|《出师表》|《桃花源记》', 'A', '出自范仲淹《岳阳楼记》。'),
((SELECT id FROM exam_paper WHERE code = 'g9-chinese-01'), 3, 'fill', '人生自古谁无死，____。（文天祥《过零丁洋》）', '', '留取丹心照汗青', '汗青指史册，表达以死明志的决心。'),
((SELECT id FROM exam_paper WHERE code = 'g9-chinese-01'), 4, 'judge', '《出师表》的作者是诸葛亮。', '', '对', '《出师表》是诸葛亮北伐前写给后主刘禅的表文。'),
((SELECT id FROM exam_paper WHERE code = 'g9-chinese-01'), 5, 'choice', '下列词语中，没有错别字的一项是？', '再接再励|迫不及待|谈笑风声|一愁莫展', 'B', '应为“再接再厉”“谈笑风生”“一筹莫展”。');
