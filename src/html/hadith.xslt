<?xml version="1.0" encoding="utf-8"?>
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
<xsl:output method="html" indent="no"/>
<xsl:template match="/">
<table id="tblHadith" class="hadith">
<tr><td class="hadithText"><xsl:value-of select="hadiths/hadith/text" disable-output-escaping="yes"/></td></tr>
<tr><td class="hadithNav"><button type="button" id="btnHadithPrev" class="buttonNextPrevEnabled">&#171; Предыдущий</button><xsl:text> </xsl:text><button type="button" id="btnHadithNext" class="buttonNextPrevEnabled">Следующий &#187;</button></td></tr>
</table>
</xsl:template>
</xsl:stylesheet>
