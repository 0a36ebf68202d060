<?xml version="1.0" encoding="utf-8"?>
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
<xsl:output method="html" indent="no"/>
<xsl:template match="/">
<div id="hadithsTOC" class="scroll"><table class="toc">
<xsl:for-each select="hadiths/hadith">
<xsl:variable name="t" select="normalize-space(text)"/>
<tr><td class="tocName"><a href="hadith.html?hid={id}">Хадис <xsl:value-of select="id"/></a></td>
<td class="tocInfo"><xsl:value-of select="substring($t, 1, 60)"/><xsl:if test="string-length($t) &gt; 60">...</xsl:if></td></tr>
</xsl:for-each>
</table></div>
</xsl:template>
</xsl:stylesheet>
