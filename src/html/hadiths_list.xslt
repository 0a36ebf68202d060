<?xml version="1.0" encoding="utf-8"?>
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
<xsl:output method="html" indent="no"/>
<xsl:template match="/">
<xsl:for-each select="hadiths/hadith">
<div id="hadithMenuElem{id}" class="listItem"><a href="hadith.html?hid={id}">Хадис <xsl:value-of select="id"/></a></div>
</xsl:for-each>
</xsl:template>
</xsl:stylesheet>
