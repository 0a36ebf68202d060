-- Образец данных (схема и записи) для data\koran.db; собирается tools/MakeData.
CREATE TABLE suras (id INT PRIMARY KEY, name_full TEXT, ayats_count INT, number TEXT, header BIT,
  page1 INT, page2 INT, page3 INT, page4 INT, page5 INT, info TEXT);
CREATE TABLE ayats (id INT PRIMARY KEY, sura INT, ayat INT, number INT, text_full TEXT, text_arab TEXT);
CREATE TABLE quran_comments (id INT PRIMARY KEY, number TEXT, sura INT, ayat INT, text TEXT);
CREATE TABLE hadiths (id INT PRIMARY KEY, text TEXT);
CREATE TABLE hadiths_comments (id INT PRIMARY KEY, hadith INT, number INT, comment_text TEXT);

INSERT INTO suras VALUES (1, 'Начало [COMMENT_0001]', 4, '1', 0, 4, 0, 0, 0, 0, 'Четыре стиха, открывающие книгу.');
INSERT INTO suras VALUES (2, 'Свет [COMMENT_0003]', 7, '2', 1, 4, 3, 0, 0, 0, 'Семь стихов на двух страницах.');
INSERT INTO suras VALUES (3, 'Пещера', 3, '3[COMMENT_0005]', 0, 3, 0, 0, 0, 0, 'Три стиха о юношах.');

INSERT INTO ayats VALUES (1, 1, 1, 1, 'С именем {Бога} Милосе`рдного начинается это чтение.',
  '&#1576;&#1616;&#1587;&#1618;&#1605;&#1616; &#1649;&#1604;&#1604;&#1617;&#1614;&#1607;&#1616; &#1575;&#1604;&#1585;&#1617;&#1614;&#1581;&#1616;&#1610;&#1605;&#1616;');
INSERT INTO ayats VALUES (2, 1, 2, 2, '[JUZ_1,HIZB_1] Хвала Тому, кто наполнил мир светом.',
  '&#1575;&#1604;&#1618;&#1581;&#1614;&#1605;&#1618;&#1583;&#1615; &#1606;&#1615;&#1608;&#1585;&#1611;&#1575;');
INSERT INTO ayats VALUES (3, 1, 3, 3, 'Он укрыл путников в пещеру от бури.[COMMENT_0002]',
  '&#1603;&#1614;&#1607;&#1618;&#1601;&#1612; &#1608;&#1614;&#1585;&#1616;&#1610;&#1581;&#1612;');
INSERT INTO ayats VALUES (4, 1, 4, 4, 'Веди нас прямо \ и не оставляй нас.[COMMENT_0002a]',
  '&#1575;&#1607;&#1618;&#1583;&#1616;&#1606;&#1614;&#1575; &#1650;&#1604;&#1618;&#1605;&#1614;&#1729;&#1772;');
INSERT INTO ayats VALUES (5, 2, 1, 1, '[HIZB_2] Это книга, в которой нет сомнения. [RUB]',
  '&#1603;&#1616;&#1578;&#1614;&#1575;&#1576;&#1612;');
INSERT INTO ayats VALUES (6, 2, 2, 2, 'Вода сходит с неба по Его воле.',
  '&#1605;&#1614;&#1575;&#1569;&#1612; &#1605;&#1616;&#1606;&#1614; &#1649;&#1604;&#1587;&#1617;&#1614;&#1605;&#1614;&#1575;&#1569;&#1616;');
INSERT INTO ayats VALUES (7, 2, 3, 3, 'Они слышат и понимают.',
  '&#1610;&#1614;&#1587;&#1618;&#1605;&#1614;&#1593;&#1615;&#1608;&#1606;&#1614;');
INSERT INTO ayats VALUES (8, 2, 4, 4, '[RUB1_2] Земля оживает после дождя.',
  '&#1571;&#1614;&#1585;&#1618;&#1590;&#1612;');
INSERT INTO ayats VALUES (9, 2, 5, 5, 'Поклонитесь {Господу} вашему. [SAJDAH][COMMENT_0004]',
  '&#1575;&#1587;&#1618;&#1580;&#1615;&#1583;&#1615;&#1608;&#1575;');
INSERT INTO ayats VALUES (10, 2, 6, 6, 'Он дал вам воду и плоды.',
  '&#1579;&#1614;&#1605;&#1614;&#1585;&#1614;&#1575;&#1578;&#1612;');
INSERT INTO ayats VALUES (11, 2, 7, 7, 'Терпеливым обещана награда.',
  '&#1571;&#1614;&#1580;&#1618;&#1585;&#1612;');
INSERT INTO ayats VALUES (12, 3, 1, 1, 'Юноши вошли в укрытие среди гор.',
  '&#1601;&#1616;&#1578;&#1618;&#1610;&#1614;&#1577;&#1612;');
INSERT INTO ayats VALUES (13, 3, 2, 2, 'Они утолили жажду водой из ручья.',
  '&#1606;&#1614;&#1607;&#1618;&#1585;&#1612;');
INSERT INTO ayats VALUES (14, 3, 3, 3, 'Их сон длился много лет.',
  '&#1606;&#1614;&#1608;&#1618;&#1605;&#1612;');

INSERT INTO quran_comments VALUES (1, '0001', 1, 0, 'Сура названа так, потому что ею открывается книга.');
INSERT INTO quran_comments VALUES (2, '0002', 1, 3, '[b]Путники[/b] - люди в дороге. Здесь слово взято в широком смысле, см. [SURA3].');
INSERT INTO quran_comments VALUES (3, '0002a', 1, 4, 'Прямая дорога описана в [SURA2_AYAT3]. \ Смотри также [COMMENT0001].');
INSERT INTO quran_comments VALUES (4, '0003', 2, 0, 'Название указывает на свет истины. Ср. [SURA2_AYAT3-AYAT5] и [COMMENT0002-0002a].');
INSERT INTO quran_comments VALUES (5, '0004', 2, 5, 'Здесь сказаны слова о поклоне, ср. [SURA3_AYAT1,3] и [COMMENT1_2]. Об этом  [b]особо[/b] говорят учёные.');
INSERT INTO quran_comments VALUES (6, '0005', 3, 0, 'Номер суры отмечен отдельно. Ср. [SURA2_AYAT6].');

INSERT INTO hadiths VALUES (1, 'Пророк сказал: «Ищите знание всю жизнь».[COMMENT_1] Так передают многие.[COMMENT_2]');
INSERT INTO hadiths VALUES (2, 'Сказано: «Молитва - источник света для верующего».[COMMENT_1]');
INSERT INTO hadiths VALUES (3, 'Он учил, что польза знания видна в делах.[COMMENT_1]');

INSERT INTO hadiths_comments VALUES (1, 1, 1, 'Здесь {учёба} понимается как путь к добру. \ Ср. [SURA2_TITLE] и [SURA1].');
INSERT INTO hadiths_comments VALUES (2, 1, 2, 'Этот свет упомянут и в [HADITH 2]. Ср. [SURA2_AYAT3-5] и [COMMENT_1].');
INSERT INTO hadiths_comments VALUES (3, 2, 1, 'Верующий идёт по пути молитвы. См. [COMMENT1_2] и [SURA3_AYAT1,2].');
INSERT INTO hadiths_comments VALUES (4, 3, 1, 'Польза видна в поступках. См. [SURA2_AYAT6].');
