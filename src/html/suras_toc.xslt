<?xml version="1.0" encoding="utf-8"?>
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
<xsl:output method="html" indent="no"/>
<xsl:template match="/">
<div id="surasTOC" class="scroll"><table class="toc">
<xsl:for-each select="suras/sura">
<tr><td class="tocNumber"><xsl:value-of select="number" disable-output-escaping="yes"/><xsl:apply-templates select="ncomment"/></td>
<td class="tocName"><a href="sura.html?sid={id}"><xsl:value-of select="name_full" disable-output-escaping="yes"/></a><xsl:apply-templates select="comment"/></td>
<td class="tocInfo"><xsl:value-of select="info" disable-output-escaping="yes"/></td></tr>
</xsl:for-each>
</table></div>
</xsl:template>
<xsl:template match="comment|ncomment">
<xsl:text> </xsl:text><a class="comment" href="popup.html?cid={.}" title="Открыть комментарий {following-sibling::*[1]}">прим.</a>
</xsl:template>
</xsl:stylesheet>
