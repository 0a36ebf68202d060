<?xml version="1.0" encoding="utf-8"?>
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
<xsl:output method="html" indent="no"/>
<xsl:template match="/suracontents">
<xsl:variable name="sura" select="suras/sura"/>
<div class="suraTitle">Сура <xsl:value-of select="$sura/number" disable-output-escaping="yes"/><xsl:text> </xsl:text><xsl:value-of select="$sura/name_full" disable-output-escaping="yes"/></div>
<table class="sura">
<xsl:for-each select="ayats/ayat">
<tr><td class="ayat"><xsl:value-of select="number" disable-output-escaping="yes"/><xsl:text> </xsl:text><xsl:value-of select="text_full" disable-output-escaping="yes"/></td>
<td class="arab"><xsl:value-of select="text_arab" disable-output-escaping="yes"/></td></tr>
</xsl:for-each>
</table>
</xsl:template>
</xsl:stylesheet>
