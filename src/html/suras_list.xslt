<?xml version="1.0" encoding="utf-8"?>
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
<xsl:output method="html" indent="no"/>
<xsl:template match="/">
<xsl:for-each select="suras/sura">
<div id="suraMenuElem{id}" class="listItem"><a href="sura.html?sid={id}" title="{info}"><xsl:value-of select="id"/>. <xsl:value-of select="name_full" disable-output-escaping="yes"/></a></div>
</xsl:for-each>
</xsl:template>
</xsl:stylesheet>
