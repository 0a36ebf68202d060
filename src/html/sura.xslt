<?xml version="1.0" encoding="utf-8"?>
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
<xsl:output method="html" indent="no"/>
<xsl:template match="/suracontents">
<xsl:variable name="sura" select="suras/sura"/>
<xsl:comment>header begin</xsl:comment>
<div class="suraTitle">Сура <xsl:value-of select="$sura/number" disable-output-escaping="yes"/><xsl:apply-templates select="$sura/ncomment"/><xsl:text> </xsl:text><xsl:value-of select="$sura/name_full" disable-output-escaping="yes"/><xsl:apply-templates select="$sura/comment"/></div>
<xsl:if test="$sura/page2 &gt; 0">
<div class="suraPages">Страницы:<xsl:for-each select="$sura/*[starts-with(name(), 'page') and . &gt; 0]">
<xsl:variable name="p" select="substring-after(name(), 'page')"/>
<xsl:text> </xsl:text>
<xsl:choose>
<xsl:when test="$p = /suracontents/@pagenum"><span class="pageActive"><xsl:value-of select="$p"/></span></xsl:when>
<xsl:otherwise><a class="page" href="sura.html?sid={$sura/id}&amp;pagenum={$p}"><xsl:value-of select="$p"/></a></xsl:otherwise>
</xsl:choose>
</xsl:for-each></div>
</xsl:if>
<div class="suraAyat">Стих <select id="cmbAyat"><option value="0">начало суры</option>
<xsl:for-each select="quickaccess/index"><option value="{@aid}"><xsl:value-of select="@aid"/></option></xsl:for-each>
</select></div>
<xsl:comment>header end</xsl:comment>
<table id="tblSura" class="sura">
<xsl:for-each select="ayats/ayat">
<xsl:if test="header_text">
<tr><td class="suraHeaderText"><xsl:value-of select="header_text" disable-output-escaping="yes"/></td>
<td class="arab"><xsl:value-of select="header_text_arab" disable-output-escaping="yes"/></td></tr>
</xsl:if>
<tr><td id="tdAyat{ayat}" class="ayat"><xsl:value-of select="number" disable-output-escaping="yes"/><xsl:text> </xsl:text><xsl:value-of select="text_full" disable-output-escaping="yes"/></td>
<td class="arab"><xsl:value-of select="text_arab" disable-output-escaping="yes"/></td></tr>
</xsl:for-each>
</table>
</xsl:template>
<xsl:template match="comment|ncomment">
<xsl:text> </xsl:text><a class="comment" href="popup.html?cid={.}" title="Открыть комментарий {following-sibling::*[1]}">прим.</a>
</xsl:template>
</xsl:stylesheet>
